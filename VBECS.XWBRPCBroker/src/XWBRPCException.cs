/*
 * Marks broker protocol failures found by the message factory and by Connect.
 */
using System;

namespace renrelio.VBECS.XWBRPCBroker
{
    public class XWBRPCException : Exception
    {
        public XWBRPCException(string message) : base(message)
        {
        }
    }
}
