using System;
using System.Xml;

namespace renrelio.vbecs.DAL.VistALink.OpenLibrary
{
    /// <summary>
    /// Creates RPC parameter objects from their <b>Param</b> xml elements.
    /// </summary>
    public class RpcParameterXmlFactory
    {
        /// <summary>
        /// Creates the RPC parameter described by a <b>Param</b> element.
        /// </summary>
        /// <param name="parameterNode">The <b>Param</b> element</param>
        /// <returns>New RPC parameter of the type named by the element</returns>
        /// <exception cref="XmlParseException">The element is not a <b>Param</b> element of a known type</exception>
        public virtual RpcParameter ParseCreateRpcParameter(XmlNode parameterNode)
        {
            if (parameterNode == null)
            {
                throw new ArgumentNullException("parameterNode");
            }

            // The element name is validated before the type attribute is read, so a non-Param node
            // fails here.
            XmlElement parameterElement = XmlUtility.ParseValidateConvertNodeToElement(parameterNode, RpcParameter.XMLCONSTS_PARAM_NODE_NAME);
            string typeName = XmlUtility.ParseGetRequiredAttributeValue(parameterElement, RpcParameter.XMLCONSTS_TYPE_PARAM_ATTRIBUTE_NAME);

            // The only type recognised is the string parameter. Other types need a branch here or
            // an override of this virtual method.
            if (RpcStringParameter.DoesParameterTypeNameMatch(typeName))
            {
                return new RpcStringParameter(parameterElement);
            }

            // The position is passed as raw attribute text, because it has not been parsed at this
            // point.
            throw new XmlParseException(SR.Exceptions.UnknownRpcParameterXmlFound(typeName,
                parameterElement.GetAttribute(RpcParameter.XMLCONSTS_POSITION_PARAM_ATTRIBUTE_NAME)));
        }
    }
}
