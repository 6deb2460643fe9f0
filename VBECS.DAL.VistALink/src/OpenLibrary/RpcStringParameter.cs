using System;
using System.Xml;

namespace renrelio.vbecs.DAL.VistALink.OpenLibrary
{
    /// <summary>
    /// Encapsulates an RPC string parameter.
    /// </summary>
    public class RpcStringParameter : RpcParameter
    {
        #region Fields
        /// <summary>
        /// Must equal the type attribute text exactly. It is used both for writing and by
        /// DoesParameterTypeNameMatch for reading.
        /// </summary>
        private const string XMLCONSTS_PARAMETER_TYPE_NAME = "string";
        #endregion

        #region Methods

        #region Public methods

        /// <summary>
        /// Creates new instance.
        /// </summary>
        /// <param name="paramPosition">RPC parameter position</param>
        public RpcStringParameter(int paramPosition)
            : this(paramPosition, null) { }

        /// <summary>
        /// Creates new instance.
        /// </summary>
        /// <param name="paramPosition">RPC parameter position</param>
        /// <param name="paramValue">RPC parameter string value</param>
        public RpcStringParameter(int paramPosition, string paramValue) :
            base(XMLCONSTS_PARAMETER_TYPE_NAME, new ParameterPosition(paramPosition), paramValue) { }

        /// <summary>
        /// Creates new instance.
        /// </summary>
        /// <param name="parameterNode">A root node that contains all necessary information to construct an instance</param>
        public RpcStringParameter(XmlNode parameterNode)
            : base(XMLCONSTS_PARAMETER_TYPE_NAME, parameterNode) { }

        /// <summary>
        /// Converts the parameter to its string value.
        /// </summary>
        /// <param name="src">Source parameter</param>
        /// <returns>String value of the parameter</returns>
        public static implicit operator string(RpcStringParameter src)
        {
            // A parameter whose value is null converts to a null string.
            return (string)src.BaseValue;
        }

        /// <summary>
        /// Checks is a passed string parameter <code>parameterTypeName</code> matches <code>this</code> instance.
        /// </summary>
        /// <param name="parameterTypeName">A string parameter that needs to be checked</param>
        /// <returns><b>True</b> if match has been found; otherwise - <b>false</b></returns>
        public static bool DoesParameterTypeNameMatch(string parameterTypeName)
        {
            // Ordinal, case-sensitive comparison, so "String" does not match.
            return (parameterTypeName == XMLCONSTS_PARAMETER_TYPE_NAME);
        }

        #endregion

        #region Protected methods

        /// <summary>
        /// Creates new instance.
        /// </summary>
        /// <param name="paramTypeName">RPC parameter type name</param>
        /// <param name="paramPosition">RPC parameter position</param>
        /// <param name="paramValue">RPC parameter string value</param>
        protected RpcStringParameter(string paramTypeName, ParameterPosition paramPosition, object paramValue) :
            base(paramTypeName, paramPosition, paramValue) { }

        /// <summary>
        /// Creates new instance.
        /// </summary>
        /// <param name="paramTypeName">RPC parameter type name</param>
        /// <param name="parameterNode">A root node that contains all necessary information to construct an instance</param>
        protected RpcStringParameter(string paramTypeName, XmlNode parameterNode) : base(paramTypeName, parameterNode) { }

        /// <summary>
        /// Writes the content of this instance to an <b>XmlWriter</b>
        /// </summary>
        /// <param name="writer">Target to where the content of the instance should be written</param>
        protected override void WriteParameterValue(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }
            // The base class writes the null marker itself, so BaseValue is non-null when this
            // runs.
            writer.WriteString((string)BaseValue);
        }

        /// <summary>
        /// Parses the xml element that contains the information for the RPC parameter
        /// </summary>
        /// <param name="parameterElement">Xml element that contains the information for the RPC parameter</param>
        protected override object ParseParameterValue(XmlElement parameterElement)
        {
            if (parameterElement == null)
            {
                throw new ArgumentNullException("parameterElement");
            }
            // InnerText joins all descendant text. An empty element gives an empty string rather
            // than null, and the null marker comes back as ordinary text.
            return parameterElement.InnerText;
        }

        #endregion

        #endregion

        #region Properties

        /// <summary>
        /// RPC parameter string value
        /// </summary>
        public string Value
        {
            get
            {
                return (string)BaseValue;
            }
            set
            {
                // Setting null is allowed; such a value is written as the null marker.
                SetBaseValue(value);
            }
        }

        /// <summary>
        /// Type of the parameter value
        /// </summary>
        public override Type BaseType
        {
            get
            {
                return _baseType;
            }
        }

        /// <summary>
        /// Cached once per type, so every instance reports the same Type object.
        /// </summary>
        private static readonly Type _baseType = typeof(string);

        #endregion
    }
}
