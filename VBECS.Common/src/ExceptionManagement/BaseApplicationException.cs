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
	}
}
