namespace veldania.med.VBECS.XWBRPCBroker
{
    public abstract class XubRpcParatemerBase
    {
        public abstract string GetString();
    }
}
