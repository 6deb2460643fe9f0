namespace renrelio.vbecs.DAL.VistALink.OpenLibrary
{
    /// <summary>
    /// Represents exception that occurs when <b>VistALink</b> reports a fault while executing a remote procedure call.
    /// </summary>
    public class RpcFaultException : VistALinkFaultException
    {
        /// <summary>
        /// Creates new instance.
        /// </summary>
        /// <param name="faultInfo">Contains <b>VistALink</b> fault information</param>
        public RpcFaultException(FaultInfo faultInfo) : base(faultInfo) { }
    }
}
