using System;

namespace PELogic
{
	/// <summary>
	/// Base for errors that carry a Status whose code and message reach the StatusUpdate and Error
	/// events.
	/// </summary>
	public abstract class PEException : Exception
	{
		protected Status status;
		
		public Status Status
		{
			get {return status;}
		}

		protected PEException()
		{
		}
	}

	public class InvalidRuleException : PEException
	{
		public InvalidRuleException(string strFormatName)
		{
			status = new ErrorStatus();
			status.Code = "001";
			status.Message = "Invalid file format {0}";
			// Subclasses change only the message, so every rule error keeps code 001 and the
			// format name as argument {0}.
			this.Status.Arguments.Add(strFormatName);
		}
	}

	public class InvalidCRuleException : InvalidRuleException
	{
		public InvalidCRuleException(string strFormatName) : base(strFormatName)
		{
			status.Message = "Invalid conversion rule in file format {0}";
		}
	}
	public class InvalidMRuleException : InvalidRuleException
	{
		public InvalidMRuleException(string strFormatName) : base(strFormatName)
		{
			status.Message = "Invalid mapping rule in file format {0}";
		}
	}

	public class InvalidRegexException : InvalidCRuleException
	{
		public InvalidRegexException(string strRegex, string strTagName, string strAlias, string strFormatName) : base(strFormatName)
		{
			status.Message = string.Format("Invalid regular expression syntax: {0} in node {2} (Node ID: {1})", strRegex.Replace("{", "{{").Replace("}", "}}"), strTagName,strAlias);
			// Strings are formatted right away, while {0} is kept for the format name argument
			// added by the base constructor; the braces of the regex are doubled so they stay text.
			status.Message += "  in file format {0}";
		}
	}

	public class FileDismatchRuleException : PEException
	{
		public FileDismatchRuleException()
		{
			status = new ErrorStatus();
			status.Code = "002";
			status.Message = "File format and bank statement mismatch";
		}
	}

	public class OperationFailedException : PEException
	{
		public OperationFailedException()
		{
			status = new ErrorStatus();
			status.Code = "003";
			status.Message = "Operation failed";
		}

		public OperationFailedException(Exception e):this()
		{
			// This replaces the status made by the chained constructor, giving an ErrorStatus
			// built from the inner exception.
			status = new ErrorStatus(e);
			status.Code = "003";
			// Braces of the exception text are doubled, as the message is a format string.
			status.Message = "Operation failed. Details: " + e.ToString().Replace("{", "{{").Replace("}", "}}");
		}
	}

	public class DIOperationException : PEException
	{
		public DIOperationException(string strStatementNo, Exception e)
		{
			status = new ErrorStatus(e);
			status.Code = "005";
			// The message ends with the full exception text, its braces doubled so they do not
			// clash with the {0} placeholder.
			status.Message = "Bank statement #{0} can not be created. Details: " + e.ToString().Replace("{", "{{").Replace("}", "}}");
			status.Arguments.Add(strStatementNo);
		}
	}
}
