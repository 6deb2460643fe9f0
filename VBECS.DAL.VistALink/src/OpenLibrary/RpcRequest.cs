using System;
using System.Xml;

namespace renrelio.vbecs.DAL.VistALink.OpenLibrary
{
    /// <summary>
    /// This class represents a RPC request that has all necessary information to be sent using a <b>VistALink</b> mechanism.
    /// </summary>
    public class RpcRequest : global::VBECS.Shared.Contracts.VistALink.IRpcRequest
    {
        #region Fields

        private readonly string _rpcName;
        private readonly string _rpcSecurityContext;
        private readonly Timeout _rpcTimeout;
        private readonly RpcParameterCollection _parameters;

        private const string XMLCONSTS_RPCREQUEST_NODE_NAME = "Request";
        private const string XMLCONSTS_RPCREQUEST_RPCNAME_ATTRIBUTE_NAME = "rpcName";
        private const string XMLCONSTS_RPCREQUEST_VERSION_ATTRIBUTE_NAME = "version";
        private const string XMLCONSTS_RPCREQUEST_VERSION_ATTRIBUTE_VALUE = "1.0";
        private const string XMLCONSTS_RPCREQUEST_RPC_CLIENT_TIMEOUT_ATTRIBUTE_NAME = "rpcClientTimeOut";

        private const string XMLCONSTS_RPCCONTEXT_NODE_NAME = "RpcContext";

        #endregion

        #region Methods

        #region Public method

        /// <summary>
        /// Creates new instance.
        /// </summary>
        /// <param name="rpcName">The name of the RPC</param>
        /// <param name="rpcSecurityContext">The RPC security context</param>
        public RpcRequest(string rpcName, string rpcSecurityContext)
            : this(rpcName, rpcSecurityContext, null) { }

        /// <summary>
        /// Creates new instance.
        /// </summary>
        /// <param name="rpcName">The name of the RPC</param>
        /// <param name="rpcSecurityContext">The RPC security context</param>
        /// <param name="rpcTimeout">Timeout for the RPC</param>
        public RpcRequest(string rpcName, string rpcSecurityContext, Timeout rpcTimeout)
        {
            if (rpcName == null)
            {
                // The attribute name constant equals the parameter name, so the exception names
                // the right argument.
                throw new ArgumentNullException(XMLCONSTS_RPCREQUEST_RPCNAME_ATTRIBUTE_NAME);
            }
            if (rpcSecurityContext == null)
            {
                throw new ArgumentNullException("rpcSecurityContext");
            }

            _rpcName = rpcName;
            _rpcSecurityContext = rpcSecurityContext;

            // The two-argument constructor passes null, so those requests always get
            // GlobalConfig.DefaultRpcRequestTimeout.
            if (rpcTimeout == null)
            {
                _rpcTimeout = GlobalConfig.DefaultRpcRequestTimeout;
            }
            else
            {
                _rpcTimeout = rpcTimeout;
            }

            _parameters = new RpcParameterCollection();
        }

        /// <summary>
        /// Creates new instance.
        /// </summary>
        /// <param name="rootElement">A root xml document element that contains all necessary information to construct an instance</param>
        /// <param name="parameterFactory">An instance of the <b>RpcParameterXmlFactory</b> class</param>
        public RpcRequest(XmlElement rootElement, RpcParameterXmlFactory parameterFactory)
        {
            if (rootElement == null)
            {
                throw new ArgumentNullException("rootElement");
            }
            if (parameterFactory == null)
            {
                throw new ArgumentNullException("parameterFactory");
            }

            // The Request element is looked up by tag name under the root, not taken as the root
            // itself.
            XmlElement rpcRequestNode = XmlUtility.ParseGetRequiredElementByUniqueTagName(rootElement,
                XMLCONSTS_RPCREQUEST_NODE_NAME);

            // check version of the RpcRequest
            XmlUtility.ParseCheckRequiredAttributeValue(
                rpcRequestNode,
                XMLCONSTS_RPCREQUEST_VERSION_ATTRIBUTE_NAME,
                XMLCONSTS_RPCREQUEST_VERSION_ATTRIBUTE_VALUE);

            // The version checked above must be the same "1.0" that WriteRpcRequestToXml writes;
            // otherwise requests written here no longer parse.
            _rpcName = XmlUtility.ParseGetRequiredAttributeValue(rpcRequestNode, XMLCONSTS_RPCREQUEST_RPCNAME_ATTRIBUTE_NAME);
            // The timeout is read as seconds, matching the ToStringSeconds form written out, so
            // the unit must stay the same on both sides.
            _rpcTimeout = Timeout.ParseStringInSeconds(
                XmlUtility.ParseGetRequiredAttributeValue(rpcRequestNode, XMLCONSTS_RPCREQUEST_RPC_CLIENT_TIMEOUT_ATTRIBUTE_NAME));

            try
            {
                _rpcSecurityContext = VistAObfuscator.Deobfuscate(XmlUtility.ParseGetRequiredElementWithUniqueNameCDataValue(rpcRequestNode,
                                                       XMLCONSTS_RPCCONTEXT_NODE_NAME));
            }
            catch (ArgumentException ex)
            {
                throw new XmlParseException(SR.Exceptions.XmlDeserializationFailedDueToInnerException(GetType().Name, XMLCONSTS_RPCCONTEXT_NODE_NAME), ex);
            }

            // Parameters are parsed last, so a bad header or context fails before any parameter is
            // created.
            _parameters = RpcParameterCollection.Parse(rpcRequestNode, parameterFactory);
        }

        /// <summary>
        /// Writes the content of this instance to an <b>XmlWriter</b>
        /// </summary>
        /// <param name="writer">Target to where the content of the instance should be written</param>
        public void WriteRpcRequestToXml(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            // The write order is attributes, then RpcContext, then Params. The xml constructor
            // reads the same structure back.
            writer.WriteStartElement(XMLCONSTS_RPCREQUEST_NODE_NAME);
            writer.WriteAttributeString(XMLCONSTS_RPCREQUEST_RPCNAME_ATTRIBUTE_NAME, _rpcName);
            writer.WriteAttributeString(XMLCONSTS_RPCREQUEST_VERSION_ATTRIBUTE_NAME, XMLCONSTS_RPCREQUEST_VERSION_ATTRIBUTE_VALUE);
            writer.WriteAttributeString(XMLCONSTS_RPCREQUEST_RPC_CLIENT_TIMEOUT_ATTRIBUTE_NAME, _rpcTimeout.ToStringSeconds());

            writer.WriteStartElement(XMLCONSTS_RPCCONTEXT_NODE_NAME);
            writer.WriteCData(VistAObfuscator.Obfuscate(_rpcSecurityContext));
            writer.WriteEndElement();

            _parameters.WriteCollectionToXml(writer);

            writer.WriteEndElement();
        }
        #endregion

        #endregion

        #region Properties

        /// <summary>
        /// The name of the RPC
        /// </summary>
        public string RpcName
        {
            get
            {
                return _rpcName;
            }
        }

        /// <summary>
        /// The RPC security context
        /// </summary>
        public string RpcSecurityContext
        {
            get
            {
                return _rpcSecurityContext;
            }
        }

        /// <summary>
        /// Timeout for the RPC
        /// </summary>
        public Timeout RpcTimeout
        {
            get
            {
                return _rpcTimeout;
            }
        }

        /// <summary>
        /// List of RPC parameters
        /// </summary>
        public RpcParameterCollection Parameters
        {
            get
            {
                // Returns the live collection; callers add parameters to the request through it.
                return _parameters;
            }
        }
        #endregion

    }
}
