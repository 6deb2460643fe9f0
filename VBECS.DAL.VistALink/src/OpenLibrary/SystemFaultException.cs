namespace renrelio.vbecs.DAL.VistALink.OpenLibrary
{
    /// <summary>
    /// Represents exception that occurs when <b>VistALink</b> system related exception was encountered.
    /// </summary>
    public class SystemFaultException : VistALinkFaultException
    {
        /// <summary>
        /// Creates new instance.
        /// </summary>
        /// <param name="faultInfo">Contains <b>VistALink</b> fault information</param>
        /// <param name="isFatal"><b>True</b> if <b>VistALink</b> exception is fatal; otherwise - <b>false</b></param>
        protected SystemFaultException(FaultInfo faultInfo, bool isFatal) : base(faultInfo, isFatal) { }

        /// <summary>
        /// Creates new instance.
        /// </summary>
        /// <param name="faultInfo">Contains <b>VistALink</b> fault information</param>
        public SystemFaultException(FaultInfo faultInfo) : base(faultInfo) { }
    }
}
