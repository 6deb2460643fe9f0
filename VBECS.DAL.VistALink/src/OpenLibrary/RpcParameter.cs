using System;
using System.Xml;

namespace renrelio.vbecs.DAL.VistALink.OpenLibrary
{
    /// <summary>
    /// Base class of RPC parameters: a parameter has a type name, a position in the RPC call and a value,
    /// and is written to xml as <code>&lt;Param type="string" position="1"&gt;value&lt;/Param&gt;</code>.
    /// </summary>
    public abstract class RpcParameter
    {
        #region Fields

        /// <summary>
        /// Type name, position and value are written in this order by WriteParameterToXml. Type
        /// name and position never change after construction; only the value can change, through
        /// SetBaseValue.
        /// </summary>
        private readonly string _typeName;
        private readonly ParameterPosition _position;
        /// <summary>
        /// May be null. A null value is written as GlobalConfig.RpcXmlNullValue instead of going
        /// through WriteParameterValue.
        /// </summary>
        private object _value;

        internal const string XMLCONSTS_PARAM_NODE_NAME = "Param";
        internal const string XMLCONSTS_TYPE_PARAM_ATTRIBUTE_NAME = "type";
        internal const string XMLCONSTS_POSITION_PARAM_ATTRIBUTE_NAME = "position";

        #endregion

        #region Methods

        #region Public methods

        /// <summary>
        /// Writes the content of this instance to an <b>XmlWriter</b>
        /// </summary>
        /// <param name="writer">Target to where the content of the instance should be written</param>
        public void WriteParameterToXml(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            // XmlWriter needs the attributes written before any element content, so the type and
            // position attributes must stay ahead of the value.
            writer.WriteStartElement(XMLCONSTS_PARAM_NODE_NAME);
            writer.WriteAttributeString(XMLCONSTS_TYPE_PARAM_ATTRIBUTE_NAME, _typeName);
            writer.WriteAttributeString(XMLCONSTS_POSITION_PARAM_ATTRIBUTE_NAME, _position.ToString());
            // This check is why subclasses never see a null value in WriteParameterValue.
            if (_value == null)
            {
                // Parsing does not turn this marker back into null: a string parameter reads it
                // back as its plain text.
                writer.WriteString(GlobalConfig.RpcXmlNullValue);
            }
            else
            {
                WriteParameterValue(writer);
            }
            writer.WriteEndElement();
        }

        #endregion

        #region Protected methods

        /// <summary>
        /// Creates new instance.
        /// </summary>
        /// <param name="paramTypeName">RPC parameter type name</param>
        /// <param name="paramPosition">RPC parameter position</param>
        /// <param name="paramValue">RPC parameter value</param>
        protected RpcParameter(string paramTypeName, ParameterPosition paramPosition, object paramValue)
        {
            if (paramTypeName == null)
            {
                throw new ArgumentNullException("paramTypeName");
            }
            // A null position is rejected here, so Position is never null for a constructed
            // parameter.
            if (paramPosition == null)
            {
                throw new ArgumentNullException("paramPosition");
            }

            _typeName = paramTypeName;
            _position = paramPosition;
            _value = paramValue;
        }

        /// <summary>
        /// Creates new instance.
        /// </summary>
        /// <param name="paramTypeName">RPC parameter type name</param>
        /// <param name="parameterNode">A root node that contains all necessary information to construct an instance</param>
        protected RpcParameter(string paramTypeName, XmlNode parameterNode)
        {
            if (paramTypeName == null)
            {
                throw new ArgumentNullException("paramTypeName");
            }
            if (parameterNode == null)
            {
                throw new ArgumentNullException("parameterNode");
            }

            // The element must be named Param before any attribute is read.
            XmlElement parameterElement = XmlUtility.ParseValidateConvertNodeToElement(parameterNode, XMLCONSTS_PARAM_NODE_NAME);
            // The type attribute must equal the subclass type name, even when the caller is the
            // factory that already matched it.
            XmlUtility.ParseCheckRequiredAttributeValue(parameterElement, XMLCONSTS_TYPE_PARAM_ATTRIBUTE_NAME, paramTypeName);

            // Only a StringParseException from the position text is wrapped, so callers see a
            // single XmlParseException type for bad positions. Other exceptions pass through
            // unchanged.
            try
            {
                _position = ParameterPosition.Parse(
                    XmlUtility.ParseGetRequiredAttributeValue(parameterElement, XMLCONSTS_POSITION_PARAM_ATTRIBUTE_NAME));
            }
            catch (StringParseException ex)
            {
                throw new XmlParseException(SR.Exceptions.XmlDeserializationFailedDueToInnerException(
                    GetType().Name, XMLCONSTS_POSITION_PARAM_ATTRIBUTE_NAME), ex);
            }

            _typeName = paramTypeName;
            // This abstract call runs from the base constructor, before the derived constructor
            // body. The override must not rely on state that body sets.
            _value = ParseParameterValue(parameterElement);
        }

        /// <summary>
        /// Sets the parameter value.
        /// </summary>
        /// <param name="newValue">New parameter value</param>
        protected void SetBaseValue(object newValue)
        {
            // Null is accepted here and is later written as the null marker.
            _value = newValue;
        }

        /// <summary>
        /// Writes the parameter value (never <b>null</b>) to an <b>XmlWriter</b> inside the parameter element.
        /// </summary>
        /// <param name="writer">Target to where the value should be written</param>
        protected abstract void WriteParameterValue(XmlWriter writer);

        /// <summary>
        /// Parses the xml element that contains the information for the RPC parameter
        /// </summary>
        /// <param name="parameterElement">Xml element that contains the information for the RPC parameter</param>
        /// <returns>The parameter value</returns>
        protected abstract object ParseParameterValue(XmlElement parameterElement);

        #endregion

        #endregion

        #region Properties

        /// <summary>
        /// RPC parameter value
        /// </summary>
        protected object BaseValue
        {
            get
            {
                return _value;
            }
        }

        /// <summary>
        /// Type of the parameter value
        /// </summary>
        public abstract Type BaseType { get; }

        /// <summary>
        /// RPC parameter type name, as written in the <b>type</b> attribute
        /// </summary>
        public string TypeName
        {
            get
            {
                return _typeName;
            }
        }

        /// <summary>
        /// RPC parameter position
        /// </summary>
        public ParameterPosition Position
        {
            get
            {
                return _position;
            }
        }

        #endregion
    }
}
