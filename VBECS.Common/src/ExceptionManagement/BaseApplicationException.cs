using System;

namespace renrelio.vbecs.ExceptionManagement
{
	/// <summary>
	/// Base of the VBECS application exceptions
	/// </summary>
	public class BaseApplicationException : ApplicationException
	{
		public BaseApplicationException(string message, Exception inner)
			: base(message, inner)
		{
		}

		/// <summary>
		/// Writes out the exception and its inner exceptions, each with its type, message and stack trace
		/// </summary>
		public static string FormatExceptionInfoAndDumpToString(Exception exception)
		{
			return exception.ToString();
		}
	}
}
