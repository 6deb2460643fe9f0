using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;

namespace renrelio.vbecs.DAL.VistALink.OpenLibrary
{
    /// <summary>
    /// Helper methods to parse <b>VistALink</b> xml messages (the <b>Parse</b> methods, which throw 
    /// <b>XmlParseException</b> when the xml is not as expected) and to write them (the <b>Gen</b> methods).
    /// </summary>
    public static class XmlUtility
    {
        #region Parse methods

        /// <summary>
        /// Finds the only descendant element of <code>rootElement</code> with the given tag name.
        /// </summary>
        /// <param name="rootElement">Element to search in</param>
        /// <param name="tagName">Tag name of the element to find</param>
        /// <returns>The element found</returns>
        /// <exception cref="XmlParseException">No element or more than one element with the tag name was found</exception>
        public static XmlElement ParseGetRequiredElementByUniqueTagName(XmlElement rootElement, string tagName)
        {
            // The null checks and the duplicate check happen in the optional variant. This method
            // only turns "not found" into an exception.
            XmlElement element = ParseGetOptionalElementByUniqueTagName(rootElement, tagName);
            if (element == null)
            {
                throw new XmlParseException(SR.Exceptions.XmlParseRequiredElementNotFound(tagName));
            }

            return element;
        }

        /// <summary>
        /// Finds the only descendant element of <code>rootElement</code> with the given tag name, if there is one.
        /// </summary>
        /// <param name="rootElement">Element to search in</param>
        /// <param name="tagName">Tag name of the element to find</param>
        /// <returns>The element found; <b>null</b> if there is no element with the tag name</returns>
        /// <exception cref="XmlParseException">More than one element with the tag name was found</exception>
        public static XmlElement ParseGetOptionalElementByUniqueTagName(XmlElement rootElement, string tagName)
        {
            if (rootElement == null)
            {
                throw new ArgumentNullException("rootElement");
            }
            if (tagName == null)
            {
                throw new ArgumentNullException("tagName");
            }

            // GetElementsByTagName searches all descendants, not just children, and matches the
            // qualified name. A same-named element nested anywhere deeper therefore makes the
            // lookup fail as a duplicate.
            XmlNodeList elements = rootElement.GetElementsByTagName(tagName);
            if (elements.Count == 0)
            {
                return null;
            }
            if (elements.Count > 1)
            {
                throw new XmlParseException(SR.Exceptions.XmlParseMoreThanOneElementWasFound(tagName, rootElement.Name));
            }

            return (XmlElement)elements[0];
        }

        /// <summary>
        /// Checks that <code>node</code> is an element with the expected name and returns it as an element.
        /// </summary>
        /// <param name="node">Node to check</param>
        /// <param name="expectedElementName">Name the element must have</param>
        /// <returns>The node as an element</returns>
        /// <exception cref="XmlParseException">The node is not an element of the expected name</exception>
        public static XmlElement ParseValidateConvertNodeToElement(XmlNode node, string expectedElementName)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }
            if (expectedElementName == null)
            {
                throw new ArgumentNullException("expectedElementName");
            }

            XmlElement element = node as XmlElement;
            // Name is the qualified name, so a prefixed element such as "x:Foo" does not match
            // "Foo". A node that is not an element gives the same not-found error.
            if (element == null || element.Name != expectedElementName)
            {
                throw new XmlParseException(SR.Exceptions.XmlParseRequiredElementNotFound(expectedElementName));
            }

            return element;
        }

        /// <summary>
        /// Checks that the element has the attribute and that the attribute has the expected value.
        /// </summary>
        /// <param name="element">Element to check</param>
        /// <param name="attributeName">Name of the attribute</param>
        /// <param name="expectedValue">Value the attribute must have</param>
        /// <exception cref="XmlParseException">The attribute is missing or has another value</exception>
        public static void ParseCheckRequiredAttributeValue(XmlElement element, string attributeName, string expectedValue)
        {
            if (expectedValue == null)
            {
                throw new ArgumentNullException("expectedValue");
            }

            // A null element or attribute name is rejected inside this call. The comparison is
            // ordinal and case-sensitive.
            string actualValue = ParseGetRequiredAttributeValue(element, attributeName);
            if (actualValue != expectedValue)
            {
                throw new XmlParseException(SR.Exceptions.XmlParseCheckAttributeValueMismatch(
                    attributeName, element.Name, expectedValue, actualValue));
            }
        }

        /// <summary>
        /// Gets the value of an attribute the element must have.
        /// </summary>
        /// <param name="element">Element to read the attribute of</param>
        /// <param name="attributeName">Name of the attribute</param>
        /// <returns>Value of the attribute</returns>
        /// <exception cref="XmlParseException">The element has no such attribute</exception>
        public static string ParseGetRequiredAttributeValue(XmlElement element, string attributeName)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }
            if (attributeName == null)
            {
                throw new ArgumentNullException("attributeName");
            }

            // GetAttribute cannot tell a missing attribute from one present with no text, so
            // presence is decided here first.
            if (!element.HasAttribute(attributeName))
            {
                throw new XmlParseException(SR.Exceptions.XmlParseRequiredAttributeMissing(attributeName, element.Name));
            }

            return element.GetAttribute(attributeName);
        }

        /// <summary>
        /// Gets the child elements of the element, in document order; text, whitespace and other nodes are skipped.
        /// </summary>
        /// <param name="parentElement">Element whose children are wanted</param>
        /// <returns>The child elements</returns>
        public static IEnumerable<XmlNode> ParseGetChildElements(XmlElement parentElement)
        {
            if (parentElement == null)
            {
                throw new ArgumentNullException("parentElement");
            }

            // A new list is returned, so later changes to the document do not alter what the
            // caller enumerates. Each item is an XmlElement, though typed as XmlNode.
            List<XmlNode> childElements = new List<XmlNode>();
            foreach (XmlNode child in parentElement.ChildNodes)
            {
                if (child.NodeType == XmlNodeType.Element)
                {
                    childElements.Add(child);
                }
            }

            return childElements;
        }

        /// <summary>
        /// Finds the only descendant element of <code>parentElement</code> with the given name 
        /// and returns the content of its CDATA section.
        /// </summary>
        /// <param name="parentElement">Element to search in</param>
        /// <param name="elementName">Name of the element holding the CDATA section</param>
        /// <returns>The CDATA content (several CDATA sections are joined)</returns>
        /// <exception cref="XmlParseException">The element is missing, not unique, or has no CDATA section</exception>
        public static string ParseGetRequiredElementWithUniqueNameCDataValue(XmlElement parentElement, string elementName)
        {
            XmlElement element = ParseGetRequiredElementByUniqueTagName(parentElement, elementName);

            // This stays null until a CDATA child is seen. An element with an empty CDATA section
            // therefore succeeds, while one with only text fails. Only direct children count; text
            // and nested elements are skipped. Example: CDATA sections "x" and "y" separated by
            // whitespace give "xy".
            StringBuilder value = null;
            foreach (XmlNode child in element.ChildNodes)
            {
                if (child.NodeType == XmlNodeType.CDATA)
                {
                    if (value == null)
                    {
                        value = new StringBuilder();
                    }
                    value.Append(child.Value);
                }
            }

            if (value == null)
            {
                throw new XmlParseException(SR.Exceptions.XmlParseCDataNotFoundWhereExpected(elementName));
            }

            return value.ToString();
        }

        #endregion

        #region Gen methods

        /// <summary>
        /// Writes an element whose content is a CDATA section.
        /// </summary>
        /// <param name="writer">Target to where the element should be written</param>
        /// <param name="elementName">Name of the element</param>
        /// <param name="cdataValue">Content of the CDATA section; <b>null</b> writes an empty section</param>
        public static void GenWriteElementWithCData(XmlWriter writer, string elementName, string cdataValue)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }
            if (elementName == null)
            {
                throw new ArgumentNullException("elementName");
            }

            writer.WriteStartElement(elementName);
            writer.WriteCData(cdataValue);
            writer.WriteEndElement();
        }

        #endregion
    }
}
