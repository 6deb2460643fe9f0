/*
 * Writes and checks the SecurityInfo element, stamped with version 1.0, that security messages
 * share; parsing needs it as the root's first child.
 */
using System;
using System.Xml;

namespace renrelio.vbecs.DAL.VistALink.OpenLibrary
{
    internal sealed class SecurityMessageImplementationMixin
    {
        private const string XMLCONSTS_SECURITY_INFO_NODE_NAME = "SecurityInfo";
        private const string XMLCONSTS_VERSION_SI_ATTRIBUTE_NAME = "version";

        private static readonly VersionNumber SecurityVersion = new VersionNumber("1.0");

        private SecurityMessageImplementationMixin() { }

        public static void WriteCommonSecurityXmlContent(XmlWriter writer)
		{
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            // Produces an empty SecurityInfo element whose version attribute reads 1.0.
            writer.WriteStartElement(XMLCONSTS_SECURITY_INFO_NODE_NAME);
            writer.WriteAttributeString(XMLCONSTS_VERSION_SI_ATTRIBUTE_NAME, SecurityVersion.ToString());
            writer.WriteEndElement();
		}
		
		public static void ParseCommonSecurityXmlContent(XmlDocument sourceDoc)
		{
            if (sourceDoc == null)
            {
                throw new ArgumentNullException("sourceDoc");
            }

	        XmlElement ele = (XmlElement)sourceDoc.DocumentElement.FirstChild;
            // The element must be the first child of the document element; placed anywhere later,
            // it counts as missing.
            if ((ele == null) || (ele.Name != XMLCONSTS_SECURITY_INFO_NODE_NAME))
            {
                throw new XmlParseException(SR.Exceptions.XmlParseRequiredElementNotFound(XMLCONSTS_SECURITY_INFO_NODE_NAME));
            }
	        // Security version is an optional attribute, for now
            if (ele.HasAttribute(XMLCONSTS_VERSION_SI_ATTRIBUTE_NAME))
            {
                // Only an older received version is refused: CompareTo above zero means the local
                // 1.0 is newer, so 0.9 is rejected while 1.0 or 2.0 pass.
                if (SecurityVersion.CompareTo(VersionNumber.Parse(ele.GetAttribute(XMLCONSTS_VERSION_SI_ATTRIBUTE_NAME))) > 0)
                {
                    throw new XmlParseException(SR.Exceptions.VistALinkSecurityVersionMismatch(
                        ele.GetAttribute(XMLCONSTS_VERSION_SI_ATTRIBUTE_NAME), SecurityVersion.ToString()));
                }
            }
		}

    }
}
