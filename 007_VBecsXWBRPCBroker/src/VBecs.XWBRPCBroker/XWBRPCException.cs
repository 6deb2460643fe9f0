using System;

namespace veldania.med.VBECS.XWBRPCBroker
{
    public class XWBRPCException : Exception
    {
        public XWBRPCException(string message) : base(message)
        {
        }
    }
}
