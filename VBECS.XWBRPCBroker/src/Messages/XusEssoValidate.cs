/*
 * Builds the frame that submits the SAML token: a header, the SPack'd version and RPC name, then
 * the token as a single global parameter that XubRpcGlobalParatemer splits into chunks and
 * AggregateRpcs serializes.
 */
using System.Collections.Generic;
using renrelio.VBECS.Communication.Common;
using renrelio.VBECS.XWBRPCBroker.Extensions;

namespace renrelio.VBECS.XWBRPCBroker.Messages
{
    public class XusEssoValidate : BaseMessage
    {
        private readonly IList<XubRpcParatemerBase> rpcParatemers;

        private const string _rpcVersion = "0"; // passed length-prefixed

        private const string _rpcName = "XUS ESSO VALIDATE";

        public XusEssoValidate(string token)
        {
            rpcParatemers = new List<XubRpcParatemerBase>
            {
                new XubRpcGlobalParatemer(token),
            };
        }

        public override byte[] GetBytes()
        {
            // SPack prepends one char holding the length, so the version "0" becomes the char with
            // code 1 followed by "0".
            var resultString =
                $"[XWB]11302{XubRpcUtils.SPack(_rpcVersion)}{XubRpcUtils.SPack(_rpcName)}{rpcParatemers.AggregateRpcs()}";
            return System.Text.Encoding.ASCII.GetBytes(resultString);
        }
    }
}
