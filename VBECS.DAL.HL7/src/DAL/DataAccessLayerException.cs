using System;

namespace renrelio.vbecs.DAL
{
	/// <summary>
	/// A failure to read or write the VBECS database
	/// </summary>
	public class DataAccessLayerException : Exception
	{
		public DataAccessLayerException(string message)
			: base(message)
		{
		}

		public DataAccessLayerException(string message, Exception innerException)
			: base(message, innerException)
		{
		}
	}
}
