using System;
using System.Collections;

namespace PELogic
{
	#region Delegates

	/// <summary>
	/// Reports the progress of an import, 0 to 100.
	/// </summary>
	public delegate void ProgressChangeHandler(int iPercentage);

	/// <summary>
	/// Reports an exception met while writing through the DI API.
	/// </summary>
	public delegate void ErrorHandler(Exception e);

	#endregion

	/// <summary>
	/// One step of an import as reported to the StatusUpdate and Error events: a code, a message
	/// with {0}, {1} placeholders, and the arguments that fill them.
	/// </summary>
	public class Status
	{
		#region Fields

		private string strCode = string.Empty;
		private string strMessage = string.Empty;
		private ArrayList arguments = new ArrayList();

		#endregion

		#region Properties

		public string Code
		{
			get { return strCode; }
			set { strCode = value; }
		}

		public string Message
		{
			get { return strMessage; }
			set { strMessage = value; }
		}

		public ArrayList Arguments
		{
			get { return arguments; }
		}

		#endregion

		/// <summary>
		/// The code and the message with its arguments filled in, as written to the log.
		/// </summary>
		public override string ToString()
		{
			return strCode + " " + string.Format(strMessage, arguments.ToArray());
		}
	}

	/// <summary>
	/// A Status that reports a failure, with the exception that caused it when there is one.
	/// </summary>
	public class ErrorStatus : Status
	{
		private Exception innerException;

		public ErrorStatus()
		{
		}

		public ErrorStatus(Exception e)
		{
			innerException = e;
		}

		public Exception InnerException
		{
			get { return innerException; }
		}
	}
}
