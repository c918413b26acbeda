using System;
using System.Collections.Generic;

namespace Zentevik.Platform
{
	/// <summary>
	/// <para>&#160;Result information containing status and details about the result.</para>
	/// <para>&#160;
	/// This is the type for the return value of <see cref="Zentevik.Platform.MyThread" />, whose methods
	/// typically return immediately while an operation is still in progress. The MyThread class is responsible
	/// for notifying the caller of <see cref="Zentevik.Platform.MyThread" /> methods when the requested operation
	/// has completed. The caller specifies a delegate function to handle the operation's completion.
	/// Once the delegate function has been called, it reads the <see cref="Zentevik.Platform.ResultInfo" /> object's
	/// result to determine the success or failure of the requested operation.
	/// </para>
	/// </summary>
	[Serializable]
	public class ResultInfo
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public ResultInfo()
		{
		}

		/// <summary>
		/// Holds arbitrary data that the shown code does not read.
		/// </summary>
		private object _data;

		// "Unknown" is a sensible default for no particular reason.
		private ResultStatus _resultStatus = ResultStatus.Unknown;
		/// <summary>
		/// Starts as empty, not null, so details can be joined without null checks.
		/// </summary>
		private string _details = string.Empty;

		/// <summary>
		/// The status part of the ResultInfo
		/// </summary>
		public ResultStatus Status
		{
			get
			{
				return _resultStatus;
			}
			set
			{
				_resultStatus = value;
			}
		}

		/// <summary>
		/// The details part of the ResultInfo
		/// </summary>
		public string Details
		{
			get
			{
				return _details;
			}
			set
			{
				_details = value;
			}
		}

		/// <summary>
		/// The data part of the ResultInfo
		/// </summary>
		public object Data
		{
			get
			{
				return _data;
			}
			set
			{
				_data = value;
			}
		}

        /// <summary>
        /// Builds one result from many. The status is the lowest numeric ResultStatus among the
        /// inputs, starting from Success. Details are joined in input order, under an optional
        /// formatted header.
        /// </summary>
        public static ResultInfo Aggregate(IEnumerable<ResultInfo> results, string header = "", params object[] headerArgs)
        {
            var result = new ResultInfo { Status = ResultStatus.Success };

            var details = new StringList();
            foreach (ResultInfo ri in results)
            {
                // This relies on the numeric order of ResultStatus. With no inputs the result
                // stays Success.
                result.Status = (ResultStatus)Math.Min((int)result.Status, (int)ri.Status);
                details.Add(ri.Details);
            }
            // With no inputs the details stay empty and no header is written.
            if (details.Count > 0)
            {
                if (!string.IsNullOrEmpty(header))
                {
                    result.Details = StringHelper.JoinHeaderAndBodyMessages(header, details, headerArgs);
                }
                else
                {
                    result.Details = StringHelper.JoinMessages(details);
                }
            }
            return result;
        }
    }
}
