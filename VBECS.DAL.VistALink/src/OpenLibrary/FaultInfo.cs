/*
 * FaultCode is a closed set of four shared instances, parsed from exact strings, so codes compare
 * by reference. FaultInfo carries a fault that is either built from its arguments or read from a
 * Fault element. A Detail child marks the richer form, which adds an error code, an optional type
 * and a message. WriteFaultInfoToXml emits the same layout and writes Detail only when the error
 * code is non-null. ToString renders every field as a labelled line through the nested builder.
 */
using System;
using System.Xml;
using System.Text;

namespace renrelio.vbecs.DAL.VistALink.OpenLibrary
{
	public sealed class FaultCode
	{
		private readonly string _faultCode;

        /// <summary>
        /// The wire text is VersionMisMatch with a capital second M, matching Parse, so a round
        /// trip through ToString and Parse returns this same instance.
        /// </summary>
        public static readonly FaultCode VersionMismatch = new FaultCode("VersionMisMatch");
        public static readonly FaultCode MustUnderstand = new FaultCode("MustUnderstand");

        public static readonly FaultCode Server = new FaultCode("Server");
        public static readonly FaultCode Client = new FaultCode("Client");

		/// <summary>
		/// Private, so the four static fields are the only instances in existence.
		/// </summary>
		private FaultCode(string faultCode)
		{
			_faultCode = faultCode;
		}

        public override string ToString()
        {
            return _faultCode;
        }

        public static FaultCode Parse(string faultCodeString)
		{
			if (faultCodeString == null)
			{
				throw new ArgumentNullException("faultCodeString");
			}

			// Matching is case-sensitive: "client" is not Client and throws StringParseException.
			switch (faultCodeString)
			{
				case "VersionMisMatch":
					return VersionMismatch;
				case "MustUnderstand":
					return MustUnderstand;
				case "Client":
					return Client;
				case "Server":
					return Server;
				default:
					throw new StringParseException(SR.Exceptions.StringEnumValueNotFound("Fault code", faultCodeString));
			}
		}
	}

	public class FaultInfo
	{
		private readonly FaultCode _faultCode;
		private readonly string _faultString;
		private readonly string _faultActor;
		private readonly string _errorCode;
		private readonly string _errorType;
		private readonly string _errorMessage;

        private const string XMLCONSTS_FAULT_NODE_NAME = "Fault";
        private const string XMLCONSTS_FAULT_CODE_NODE_NAME = "FaultCode";
        private const string XMLCONSTS_FAULT_STRING_NOGE_NAME = "FaultString";
        private const string XMLCONSTS_FAULT_ACTOR_NODE_NAME = "FaultActor";
        private const string XMLCONSTS_DETAIL_NODE_NAME = "Detail";
        private const string XMLCONSTS_ERROR_NODE_NAME = "Error";
        private const string XMLCONSTS_MESSAGE_NODE_NAME = "Message";
        private const string XMLCONSTS_CODE_MSG_ATTRIBUTE_NAME = "code";
        private const string XMLCONSTS_TYPE_MSG_ATTRIBUTE_NAME = "type";

        /// <summary>
        /// Only faultCode and faultString are required; the string must be non-empty but may be
        /// spaces, and the actor and error fields may be null.
        /// </summary>
        public FaultInfo(FaultCode faultCode, string faultString, string faultActor,
			string errorCode, string errorType, string errorMessage)
		{
			if (faultCode == null)
			{
				throw new ArgumentNullException("faultCode");
			}
            else if (faultString == null)
            {
                throw new ArgumentNullException("faultString");
            }
            else if (faultString == string.Empty)
            {
                throw new ArgumentOutOfRangeException(SR.Exceptions.FaultMessageFaultStringCannotBeEmpty());
            }

            _faultCode = faultCode;
            _faultString = faultString;
            _faultActor = faultActor;
            _errorCode = errorCode;
            _errorType = errorType;
            _errorMessage = errorMessage;
		}

        /// <summary>
        /// Accepts either the Fault element itself or an element that XmlUtility searches for a
        /// Fault child by tag name, then reads FaultCode and FaultString as required children.
        /// </summary>
        public FaultInfo(XmlElement rootElement)
        {
            if (rootElement == null)
            {
                throw new ArgumentNullException("rootElement");
            }
            XmlElement faultElement;
            if (rootElement.Name == XMLCONSTS_FAULT_NODE_NAME)
            {
                faultElement = rootElement;
            }
            else
            {
                faultElement = XmlUtility.ParseGetRequiredElementByUniqueTagName(rootElement, XMLCONSTS_FAULT_NODE_NAME);
            }
            _faultCode = FaultCode.Parse(XmlUtility.ParseGetRequiredElementByUniqueTagName(
                faultElement, XMLCONSTS_FAULT_CODE_NODE_NAME).InnerText);
            _faultString = XmlUtility.ParseGetRequiredElementByUniqueTagName(
                faultElement, XMLCONSTS_FAULT_STRING_NOGE_NAME).InnerText;
            // The InnerText of an empty FaultString element is "", which is rejected here just as
            // the constructor rejects it.
            if (_faultString == null || _faultString == string.Empty)
            {
                throw new XmlParseException(SR.Exceptions.FaultMessageFaultStringCannotBeEmpty());
            }
            XmlElement ele = XmlUtility.ParseGetOptionalElementByUniqueTagName(faultElement, XMLCONSTS_FAULT_ACTOR_NODE_NAME);
            // A missing FaultActor leaves null, while an empty one gives "".
            _faultActor = ele != null ? ele.InnerText : null;
            if ((ele = XmlUtility.ParseGetOptionalElementByUniqueTagName(faultElement, XMLCONSTS_DETAIL_NODE_NAME)) == null)
            { 
                // Then this is just a Fault Message, no more stuff to parse.
                return;
            }
            // Else, we're dealing with a Security Fault Message, continue

            ele = XmlUtility.ParseGetRequiredElementByUniqueTagName(ele, XMLCONSTS_ERROR_NODE_NAME);
            // Within Detail, Error must carry a code attribute; type is optional and stays null
            // when absent, and the Message child's text becomes the error message.
            _errorCode = XmlUtility.ParseGetRequiredAttributeValue(ele, XMLCONSTS_CODE_MSG_ATTRIBUTE_NAME);
            if (ele.HasAttribute(XMLCONSTS_TYPE_MSG_ATTRIBUTE_NAME))
            {
                _errorType = ele.GetAttribute(XMLCONSTS_TYPE_MSG_ATTRIBUTE_NAME);
            }
            ele = XmlUtility.ParseGetRequiredElementByUniqueTagName(ele, XMLCONSTS_MESSAGE_NODE_NAME);
            _errorMessage = ele.InnerText;
        }

        /// <summary>
        /// Detail is written only when the error code is non-null, so an instance with a type or
        /// message but no code loses them on output.
        /// </summary>
        public void WriteFaultInfoToXml(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            writer.WriteStartElement(XMLCONSTS_FAULT_NODE_NAME);
            writer.WriteElementString(XMLCONSTS_FAULT_CODE_NODE_NAME, _faultCode.ToString());
            writer.WriteElementString(XMLCONSTS_FAULT_STRING_NOGE_NAME, _faultString);
            if (_faultActor != null)
            {
                writer.WriteElementString(XMLCONSTS_FAULT_ACTOR_NODE_NAME, _faultActor);
            }
            if (_errorCode != null)
            {
                writer.WriteStartElement(XMLCONSTS_DETAIL_NODE_NAME);
                writer.WriteStartElement(XMLCONSTS_ERROR_NODE_NAME);
                writer.WriteAttributeString(XMLCONSTS_CODE_MSG_ATTRIBUTE_NAME, _errorCode);
                // XmlWriter writes a null value as an empty attribute, so a missing type comes
                // back as "" rather than null when this output is parsed again.
                writer.WriteAttributeString(XMLCONSTS_TYPE_MSG_ATTRIBUTE_NAME, _errorType);    // Write even if null
                // The message goes through the XmlUtility CDATA helper, and parsing reads it back
                // through InnerText.
                XmlUtility.GenWriteElementWithCData(writer, XMLCONSTS_MESSAGE_NODE_NAME, _errorMessage);
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        #region Public properties
        public FaultCode FaultCode
		{
            get { return _faultCode; }
		}

        public string FaultString
        {
            get { return _faultString; }
        }

        public string FaultActor
        {
            get { return _faultActor; }
        }

        public string ErrorCode
        {
            get { return _errorCode; }
        }

        public string ErrorType
        {
            get { return _errorType; }
        }

        public string ErrorMessage
        {
            get { return _errorMessage; }
        }
        #endregion

        /// <summary>
        /// Accumulates lines ended by Environment.NewLine and shows null or whitespace-only values
        /// as N/A.
        /// </summary>
        class ToStringBuilder
        {
            private StringBuilder _sb;
            public ToStringBuilder()
            {
                _sb = new StringBuilder();
            }
            public void AppendLine(string stringToAdd)
            {
                _sb.Append(stringToAdd);
                _sb.Append(Environment.NewLine);
            }
            public void AppendValuePairLine(string valueName, string valueToShow)
            {
                _sb.AppendFormat("{0}: {1}", valueName, ConvertNullStringToNA(valueToShow));
                _sb.Append(Environment.NewLine);
            }
            private static string ConvertNullStringToNA(string inputString)
            {
                return (inputString == null || inputString.Trim() == string.Empty ? "N/A" : inputString);
            }
            public override string ToString()
            {
                return _sb.ToString();
            }
        }

		/// <summary>
		/// For a Server fault with string Timeout and no actor or detail, the result is Fault
		/// information:, Code: Server and String: Timeout, then Actor, Error code, Error type and
		/// Error message each as N/A, one per line.
		/// </summary>
		public override string ToString()
		{
			ToStringBuilder ltb = new ToStringBuilder();
            ltb.AppendLine("Fault information:");
            ltb.AppendValuePairLine("Code", _faultCode.ToString());
			ltb.AppendValuePairLine("String", _faultString);
            ltb.AppendValuePairLine("Actor", _faultActor);
            ltb.AppendValuePairLine("Error code", _errorCode);
			ltb.AppendValuePairLine("Error type", _errorType);
			ltb.AppendValuePairLine("Error message", _errorMessage);
			return ltb.ToString();
		}
	}
}
