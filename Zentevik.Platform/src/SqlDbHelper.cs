/*
 * Formats a SqlErrorCollection as text, one line per error. The method is virtual, so a subclass
 * can change the format.
 */
using System.Data.SqlClient;
using System.Text;
using Zentevik.iX.DependencyInjection;

namespace Zentevik.Platform
{
    public class SqlDbHelper : IComponentResolvable
    {
        /// <summary>
        /// One line per SQL error: number, severity, procedure, line and message.
        /// </summary>
        public virtual string GetSqlErrorMessages(SqlErrorCollection errors)
        {
            var builder = new StringBuilder();
            foreach (SqlError error in errors)
            {
                // Class is SQL Server's severity level. Procedure is empty when the error did not
                // come from a stored procedure.
                builder.AppendLine(StringHelper.Format("Error {0}, Severity {1}, Procedure {2}, Line {3}: {4}",
                    error.Number, error.Class, error.Procedure, error.LineNumber, error.Message));
            }
            return builder.ToString();
        }
    }
}
