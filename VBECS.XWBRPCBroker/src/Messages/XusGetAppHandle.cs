/*
 * Builds the frame that requests an application handle; it has no parameter list, only a fixed
 * suffix after the packed version and name.
 */
using renrelio.VBECS.Communication.Common;

namespace renrelio.VBECS.XWBRPCBroker.Messages
{
    public class XusGetAppHandle : BaseMessage
    {
        private const string _rpcVersion = "0"; // passed length-prefixed
        private const string _rpcName = "XUS GET TOKEN";

        public override byte[] GetBytes()
        {
            // CountWidth is 3, so the header reads "[XWB]11302", as in the other messages.
            var resultString = string.Format("[XWB]11{0}02{1}{2}54f", XubRpcUtils.CountWidth,
                XubRpcUtils.SPack(_rpcVersion),
                XubRpcUtils.SPack(_rpcName));
            return System.Text.Encoding.ASCII.GetBytes(resultString);
        }
    }
}
