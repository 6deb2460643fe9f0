using System;

namespace renrelio.vbecs.Common
{
	/// <summary>
	/// The database could not be reached: a connection to it failed to open; the message says why
	/// </summary>
	public class SqlConnectionException : Exception
	{
		public SqlConnectionException(string message)
			: base(message)
		{
		}

		public SqlConnectionException(string message, Exception innerException)
			: base(message, innerException)
		{
		}
	}
}
