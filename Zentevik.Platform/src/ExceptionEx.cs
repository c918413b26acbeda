using Zentevik.iX.DependencyInjection;
using System;
using System.Data.SqlClient;
using System.Runtime.Serialization;
using System.Text;

namespace Zentevik.Platform
{
    /// <summary>
    /// Provide an ability to get the inner most exception. Also provide an abstract exception with exception stack aggregated. Leaf class may override its specific
    /// member details to provide meaningful error information for the leaf most failure.
    /// </summary>
    [Serializable]
    public class ExceptionEx : Exception
    {
        protected ExceptionEx(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public ExceptionEx()
            : base()
        {
        }

        public ExceptionEx(string message)
            : base(message)
        {
        }

        public ExceptionEx(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Resolved once, when this type is first used, and shared by every call to
        /// ToDetailedString.
        /// </summary>
        private static readonly SqlDbHelper _sqlDbHelper = ComponentResolver.Resolve<SqlDbHelper>();

        /// <summary>
        /// Use this API to get an detailed explanation about the the exception if raised from SQL.
        /// </summary>
        /// <param name="ex">Base exception class</param>
        /// <returns>String about detailed message.</returns>
        public static string ToDetailedString(Exception ex)
        {
            StringBuilder exceptionMessage = new StringBuilder();

            SqlException sqlException = ex as SqlException;
            if (sqlException != null)
            {
                // For a SQL failure only the text built from its error collection is used, not
                // ex.ToString(), so its stack trace is left out.
                exceptionMessage.AppendLine(_sqlDbHelper.GetSqlErrorMessages(sqlException.Errors));
            }
            else
            {
                exceptionMessage.AppendLine(ex.ToString());
            }

            if (ex.InnerException != null)
            {
                exceptionMessage.AppendLine(ToDetailedString(ex.InnerException));
            }

            return exceptionMessage.ToString();
        }
    }
}
