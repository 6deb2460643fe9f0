namespace renrelio.vbecs.DAL.VistALink.OpenLibrary
{
    /// <summary>
    /// Represents exception that occurs when RPC timeout exceeded.
    /// </summary>
    public class RpcTimeoutException : RpcFaultException
    {
        /// <summary>
        /// Creates new instance.
        /// </summary>
        /// <param name="faultInfo">Contains <b>VistALink</b> fault information</param>
        public RpcTimeoutException(FaultInfo faultInfo) : base(faultInfo) { }
    }
}
