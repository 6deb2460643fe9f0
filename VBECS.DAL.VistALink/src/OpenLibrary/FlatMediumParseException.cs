/*
 * Exception type deriving from VistALinkException with empty, message, and message-plus-inner
 * constructors, each forwarding to its base.
 */
using System;

namespace renrelio.vbecs.DAL.VistALink.OpenLibrary
{
	public class FlatMediumParseException : VistALinkException
	{
		public FlatMediumParseException()
		{
		}

		public FlatMediumParseException(string message)
			: base(message)
		{
		}

		public FlatMediumParseException(string message, Exception inner)
			: base(message, inner)
		{
		}
	}
}
