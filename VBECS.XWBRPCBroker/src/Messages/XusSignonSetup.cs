/*
 * Builds the sign-on setup frame with two fixed literal parameters, an empty string and "1",
 * serialized through AggregateRpcs.
 */
using System.Collections.Generic;
using renrelio.VBECS.Communication.Common;
using renrelio.VBECS.XWBRPCBroker.Extensions;

namespace renrelio.VBECS.XWBRPCBroker.Messages
{
    public class XusSignonSetup : BaseMessage
    {
        private const string _rpcVersion = "0"; // passed length-prefixed
        private const string _rpcName = "XUS SIGNON SETUP";

        private readonly IList<XubRpcParatemerBase> rpcParatemers;

        public override byte[] GetBytes()
        {
            var resultString =
                $"[XWB]11302{XubRpcUtils.SPack(_rpcVersion)}{XubRpcUtils.SPack(_rpcName)}{rpcParatemers.AggregateRpcs()}";
            return System.Text.Encoding.ASCII.GetBytes(resultString);
        }

        public XusSignonSetup()
        {
            // Order matters: the list serializes as "5" + "0000f" + "00011f". The empty string
            // packs as "000" instead of throwing.
            rpcParatemers = new List<XubRpcParatemerBase>
            {
                new XubRpcParatemer(string.Empty),
                new XubRpcParatemer("1")
            };
        }
    }
}
