/*
 * Parses a WS-Trust SOAP response and reports whether it carries a valid status. The constructor
 * reads the status Code, and only a code ending in "status/valid" sets AuthenticationStatus. In
 * every other case it also reads the Reason text into FailureReason. All properties are fixed once
 * construction ends.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.XPath;

namespace renrelio.VBECS.XWBRPCBroker
{
    internal class Saml
    {
        public bool AuthenticationStatus { get; private set; }

        public string StatusCode { get; }

        public string OriginalSamlData { get; }

        public string FailureReason { get; }

        public Saml(string originalSamlData)
        {
            OriginalSamlData = originalSamlData;

            // XPathDocument throws here on malformed XML, so an unparsable response surfaces as an
            // exception instead of a false status.
            using (var stringReader = new StringReader(originalSamlData))
            {
                var samlPath = new XPathDocument(stringReader);
                var nav = samlPath.CreateNavigator();

                if (nav.NameTable == null)
                {
                    throw new ApplicationException("");
                }

                XmlNamespaceManager xmlns = null;

                // The queries match by namespace URI through this manager, so the response may use
                // any prefixes for these namespaces.
                if (nav.NameTable != null)
                {
                    xmlns = new XmlNamespaceManager(nav.NameTable);
                    xmlns.AddNamespace("soapenv", "http://schemas.xmlsoap.org/soap/envelope/");
                    xmlns.AddNamespace("wst", "http://schemas.xmlsoap.org/ws/2005/02/trust");
                    xmlns.AddNamespace("saml", "urn:oasis:names:tc:SAML:2.0:assertion");
                }

                var nodeIterator = nav.Select("//soapenv:Envelope/soapenv:Body/wst:RequestSecurityTokenResponse/wst:Status/wst:Code", xmlns);

                // A missing Code leaves StatusCode null, and the status stays false.
                if (!nodeIterator.MoveNext())
                {
                    AuthenticationStatus = false;
                }
                else
                {
                    StatusCode = nodeIterator.Current.Value;
                    // Any code that does not end this way, such as one ending in "status/invalid",
                    // leaves the status false.
                    if (StatusCode.EndsWith("status/valid"))
                    {
                        AuthenticationStatus = true;
                    }
                }

                if (!AuthenticationStatus)
                {
                    nodeIterator = nav.Select("//soapenv:Envelope/soapenv:Body/wst:RequestSecurityTokenResponse/wst:Status/wst:Reason", xmlns);
                    if (nodeIterator.MoveNext())
                    {
                        FailureReason = nodeIterator.Current.Value;
                    }
                }
            }
        }
    }
}
