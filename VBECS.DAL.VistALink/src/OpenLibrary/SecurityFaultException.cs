namespace renrelio.vbecs.DAL.VistALink.OpenLibrary
{
    /// <summary>
    /// Represents exception that occurs when <b>VistALink</b> security related exception was encountered.
    /// </summary>
    public class SecurityFaultException : VistALinkFaultException
    {
        /// <summary>
        /// Creates new instance.
        /// </summary>
        /// <param name="faultInfo">Contains <b>VistALink</b> fault information</param>
        public SecurityFaultException(FaultInfo faultInfo) : base(faultInfo) { }
    }
}
