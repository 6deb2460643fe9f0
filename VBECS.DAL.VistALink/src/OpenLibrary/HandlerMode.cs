/*
 * Closed set of two shared handler-mode values, single call and singleton, whose private
 * constructor keeps them the only instances. Parse maps the exact, case-sensitive text back to the
 * shared instance, so modes compare by reference, and throws StringParseException for anything
 * else.
 */
using System;

namespace renrelio.vbecs.DAL.VistALink.OpenLibrary
{
	public class HandlerMode
	{
		private string _handlerMode;

        public static readonly HandlerMode SingleCall = new HandlerMode("single call");
        public static readonly HandlerMode Singleton = new HandlerMode("singleton");

		private HandlerMode(string handlerMode)
		{
			_handlerMode = handlerMode;
		}

        public override string ToString()
        {
            return _handlerMode;
        }

        public static HandlerMode Parse(string handlerModeString)
		{
			if (handlerModeString == null)
			{
				throw new ArgumentNullException("handlerModeString");
			}

			switch (handlerModeString)
			{
				case "single call":
					return SingleCall;
				case "singleton":
					return Singleton;
				default:
					throw new StringParseException(SR.Exceptions.StringEnumValueNotFound("Handler mode", handlerModeString));
			}
		}
	}
}
