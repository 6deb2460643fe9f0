/*
 * Turns multi-line post-sign-in text into a PostSignInText element holding one Line element per
 * line, and reads it back. Writing splits with StringReader, which accepts \r\n, \n or \r. Reading
 * joins the Line texts with Environment.NewLine, so line endings come back in platform form and a
 * trailing newline is lost.
 */
using System;
using System.Xml;
using System.Text;
using System.IO;

namespace renrelio.vbecs.DAL.VistALink.OpenLibrary
{
    internal sealed class SecurityLogonNonFailureResponseMessageImplementationMixin
    {
        private const string XMLCONSTS_POST_SIGN_IN_TEXT_NODE_NAME = "PostSignInText";
        private const string XMLCONSTS_LINE_NODE_NAME = "Line";

        private SecurityLogonNonFailureResponseMessageImplementationMixin() { }

        internal static void WritePostSignInTextToXml(XmlWriter writer, string postSignInText, bool forceWriteOfElement)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }
            else if (postSignInText == null || postSignInText == string.Empty)
            {
                // Null or empty text writes nothing unless forced, in which case an empty
                // PostSignInText element is written.
                if (forceWriteOfElement)
                {
                    writer.WriteElementString(XMLCONSTS_POST_SIGN_IN_TEXT_NODE_NAME, null);
                }
                return;
            }
            StringReader sr = new StringReader(postSignInText);
            writer.WriteStartElement(XMLCONSTS_POST_SIGN_IN_TEXT_NODE_NAME);
            string line;
            while ((line = sr.ReadLine()) != null)
            {
                writer.WriteElementString(XMLCONSTS_LINE_NODE_NAME, line);
            }
            writer.WriteEndElement();
        }

        internal static string ParsePostSignInTextXml(XmlElement responseElement, bool requirePostSignInTextElement)
        {
            if (responseElement == null)
            {
                throw new ArgumentNullException("responseElement");
            }
            // The element must be the response's very first child; a comment or other node placed
            // before it counts as missing, giving null or an error depending on the flag.
            if (responseElement.FirstChild == null || responseElement.FirstChild.Name != XMLCONSTS_POST_SIGN_IN_TEXT_NODE_NAME)
            {
                if (requirePostSignInTextElement)
                {
                    throw new XmlParseException(SR.Exceptions.XmlParseRequiredElementNotFound(XMLCONSTS_POST_SIGN_IN_TEXT_NODE_NAME));
                }
                else
                {
                    return null;
                }
            }
            XmlNode lineNode = responseElement.FirstChild.FirstChild;
            // An empty element parses to null rather than "", so a forced empty element reads back
            // as null.
            if (lineNode == null)
            {
                return null;
            }
            StringBuilder ret = new StringBuilder();
            bool firstLine = true;
            while (lineNode != null)
            {
                // Non-element nodes such as whitespace or comments between lines are skipped, but
                // any element other than Line aborts the parse.
                if (lineNode.NodeType == XmlNodeType.Element)
                {
                    if (lineNode.Name != XMLCONSTS_LINE_NODE_NAME)
                    {
                        throw new XmlParseException(SR.Exceptions.XmlParseRequiredElementNotFound(XMLCONSTS_LINE_NODE_NAME));
                    }
                    // The separator goes before every line but the first, so Lines A and B give A,
                    // a newline, then B, with no trailing newline.
                    if (!firstLine)
                    {
                        ret.Append(Environment.NewLine);
                    }
                    else
                    {
                        firstLine = false;
                    }
                    ret.Append(lineNode.InnerText);
                }
                lineNode = lineNode.NextSibling;
            }
            return ret.ToString();
        }
    }
}
