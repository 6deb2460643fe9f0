/*
 * Each subclass renders itself as one string, and AggregateRpcs concatenates these strings in list
 * order.
 */
namespace renrelio.VBECS.XWBRPCBroker
{
    public abstract class XubRpcParatemerBase
    {
        public abstract string GetString();
    }
}
