/*
 * Renders one literal parameter: null as "4f", otherwise "0" plus the LPack'd value plus "f", so
 * "1" gives "00011f".
 */
namespace renrelio.VBECS.XWBRPCBroker
{
    internal class XubRpcParatemer : XubRpcParatemerBase
    {
        private readonly string _innerValue;

        public XubRpcParatemer(string innerValue)
        {
            _innerValue = innerValue;
        }

        public override string GetString()
        {
            return _innerValue == null ? "4f" : "0" + XubRpcUtils.LPack(_innerValue) + "f";
        }
    }
}
