/*
 * Exception wrapping an XmlException raised while reading a VistALink message, with a fixed
 * message text.
 */
using System.Xml;

namespace renrelio.vbecs.DAL.VistALink.OpenLibrary
{
	public class MalformedVistALinkMessageXmlSourceException : VistALinkException
	{
        public MalformedVistALinkMessageXmlSourceException(XmlException inner)
            : base(SR.Exceptions.MalformedVistALinkMessageXmlString(), inner)
		{
		}
	}
}
