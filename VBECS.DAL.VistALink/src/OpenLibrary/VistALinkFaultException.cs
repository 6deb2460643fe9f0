namespace renrelio.vbecs.DAL.VistALink.OpenLibrary
{
    /// <summary>
    /// Represents <b>VistALink</b> fault exception.
    /// </summary>
    public class VistALinkFaultException : VistALinkException
    {
        /// <summary>
        /// Creates new instance.
        /// </summary>
        /// <param name="faultInfo">Contains <b>VistALink</b> fault information</param>
        public VistALinkFaultException(FaultInfo faultInfo) : this(faultInfo, false) { }

        /// <summary>
        /// Creates new instance.
        /// </summary>
        /// <param name="faultInfo">Contains <b>VistALink</b> fault information</param>
        /// <param name="isFatal"><b>True</b> if <b>VistALink</b> exception is fatal; otherwise - <b>false</b></param>
        protected VistALinkFaultException(FaultInfo faultInfo, bool isFatal)
            : base(PrepareExceptionMessageFromFaultInfo(faultInfo))
        {
            // The message is built by the static helper in the base call before these fields are
            // set. A null faultInfo is accepted and leaves FaultInfo null.
            _faultInfo = faultInfo;
            _fatalFlag = isFatal;
        }

        /// <summary>
        /// Retrieve information that should be displayed when an exception of this instance is thrown.
        /// </summary>
        /// <param name="faultInfo">An instance of the <b>FaultInfo</b> class</param>
        private static string PrepareExceptionMessageFromFaultInfo(FaultInfo faultInfo)
        {
            // Static because it runs inside the base constructor call, before the instance exists.
            // A null faultInfo gets the no-fault-information message instead of an exception.
            if (faultInfo != null)
                return SR.Exceptions.FaultExceptionFaultMessageReceived(faultInfo.ErrorMessage, faultInfo.ToString());
            else
                return SR.Exceptions.FaultExceptionNoFaultInfoAvailable();
        }

        #region Accessors

        /// <summary>
        /// Contains <b>VistALink</b> fault information.
        /// </summary>
        public FaultInfo FaultInfo
        {
            get
            {
                return _faultInfo;
            }
        }

        /// <summary>
        /// <b>True</b> if <b>VistALink</b> exception is fatal; otherwise - <b>false</b>
        /// </summary>
        public bool IsFatal
        {
            get
            {
                return _fatalFlag;
            }
        }
        #endregion

        #region Fields
        private readonly FaultInfo _faultInfo;
        /// <summary>
        /// Only the protected constructor can set this. The public constructor always passes false,
        /// so a fatal fault needs a derived type.
        /// </summary>
        private readonly bool _fatalFlag;
        #endregion

    }
}
