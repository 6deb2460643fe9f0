using System;
using System.Collections.Generic;
using System.Xml;

namespace renrelio.vbecs.DAL.VistALink.OpenLibrary
{
    /// <summary>
    /// The parameters of an RPC request, kept in the order of their positions; a position can be taken only once.
    /// </summary>
    public class RpcParameterCollection : global::VBECS.Shared.Contracts.VistALink.IRpcRequestParameters
    {
        #region Fields

        /// <summary>
        /// Keyed by the integer position, so Values always enumerates in ascending position,
        /// whatever the order of Add calls. For example, adding positions 3 then 1 writes 1 then 3.
        /// </summary>
        private readonly SortedList<int, RpcParameter> _parameters;

        private const string XMLCONSTS_PARAMS_NODE_NAME = "Params";

        #endregion

        #region Methods

        #region Public methods

        /// <summary>
        /// Creates new empty instance.
        /// </summary>
        public RpcParameterCollection()
        {
            _parameters = new SortedList<int, RpcParameter>();
        }

        /// <summary>
        /// Adds a parameter to the collection.
        /// </summary>
        /// <param name="parameterToAdd">Parameter to add</param>
        /// <returns>The parameter added</returns>
        /// <exception cref="ArgumentException">The collection already has a parameter at the same position</exception>
        /// <exception cref="InvalidOperationException">The collection already has the maximum number of parameters</exception>
        public RpcParameter Add(RpcParameter parameterToAdd)
        {
            if (parameterToAdd == null)
            {
                throw new ArgumentNullException("parameterToAdd");
            }
            // The duplicate check comes before the limit check. A duplicate position therefore
            // reports as a duplicate even when the collection is full.
            if (_parameters.ContainsKey(parameterToAdd.Position.ToInt32()))
            {
                throw new ArgumentException(SR.Exceptions.RpcParameterCollectionDuplicateParameterPosition(parameterToAdd.Position));
            }
            // Uses >=, so the collection never holds more than MaxRpcParametersNumber items. With
            // a limit of 3, the fourth Add throws.
            if (_parameters.Count >= GlobalConfig.MaxRpcParametersNumber)
            {
                throw new InvalidOperationException(SR.Exceptions.MaxNumberOfRpcParametersReached(GlobalConfig.MaxRpcParametersNumber));
            }

            _parameters.Add(parameterToAdd.Position.ToInt32(), parameterToAdd);
            return parameterToAdd;
        }

        /// <summary>
        /// Parses the parameters of an RPC request.
        /// </summary>
        /// <param name="requestNode">The RPC request element; when it has no <b>Params</b> element the collection is empty</param>
        /// <param name="parameterFactory">Factory that creates a parameter from its xml element</param>
        /// <returns>New instance holding the parsed parameters</returns>
        public static RpcParameterCollection Parse(XmlElement requestNode, RpcParameterXmlFactory parameterFactory)
        {
            if (requestNode == null)
            {
                throw new ArgumentNullException("requestNode");
            }
            if (parameterFactory == null)
            {
                throw new ArgumentNullException("parameterFactory");
            }

            RpcParameterCollection collection = new RpcParameterCollection();
            // A missing Params element is not an error and yields an empty collection.
            XmlElement paramsElement = XmlUtility.ParseGetOptionalElementByUniqueTagName(requestNode, XMLCONSTS_PARAMS_NODE_NAME);
            if (paramsElement == null)
            {
                return collection;
            }

            foreach (XmlNode child in XmlUtility.ParseGetChildElements(paramsElement))
            {
                try
                {
                    collection.Add(parameterFactory.ParseCreateRpcParameter(child));
                }
                catch (Exception ex)
                {
                    // Failures from Add (duplicate position, limit reached, null parameter via
                    // ArgumentNullException) are wrapped with the child's name. Parse errors from
                    // the factory are rethrown with their stack trace kept.
                    if (ex is ArgumentException || ex is InvalidOperationException)
                    {
                        throw new XmlParseException(SR.Exceptions.XmlDeserializationFailedDueToInnerException(
                            typeof(RpcParameterCollection).Name, child.Name), ex);
                    }
                    throw;
                }
            }

            return collection;
        }

        /// <summary>
        /// Writes the <b>Params</b> element with every parameter, in the order of their positions, to an <b>XmlWriter</b>.
        /// </summary>
        /// <param name="writer">Target to where the content of the instance should be written</param>
        public void WriteCollectionToXml(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            // The Params element is written even when the collection is empty, and Parse reads
            // that back as an empty collection.
            writer.WriteStartElement(XMLCONSTS_PARAMS_NODE_NAME);
            foreach (RpcParameter parameter in _parameters.Values)
            {
                parameter.WriteParameterToXml(writer);
            }
            writer.WriteEndElement();
        }

        #endregion

        #endregion

        #region Properties

        /// <summary>
        /// Number of parameters in the collection
        /// </summary>
        public int Count
        {
            get
            {
                return _parameters.Count;
            }
        }

        #endregion
    }
}
