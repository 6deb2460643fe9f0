/*
 * Holds the SAML server address and a fixed WS-Trust request body, and passes both to a new
 * SamlProviderHttpClient on every GetToken call. Both values are fixed when the instance is built,
 * and the shared instance lives in SamlContext.
 */
using System;
using VBECS.Shared.AppServices;
using VBECS.Shared.Contracts;

namespace renrelio.VBECS.XWBRPCBroker
{
    public class SamlTokenProvider
    {
        private readonly string _samlServer = GlobalContext.Instance().AppSettingsReader.GetValue<string>(ApplicationNames.Vbecs, "SAML_URL");

        /// <summary>
        /// A RequestSecurityToken with request type Validate and a TLS base, so the server
        /// authenticates the client certificate. AppliesTo names this machine's https address with
        /// a /vbecs path.
        /// </summary>
        private readonly string _iamPostMessage = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:ns=" +
                                                  "\"http://docs.oasis-open.org/ws-sx/ws-trust/200512\"><soapenv:Header/>" +
                                                  "<soapenv:Body><ns:RequestSecurityToken><ns:Base><wss:TLS " +
                                                  "xmlns:wss=" +
                                                  "\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd\"/>" +
                                                  "</ns:Base><wsp:AppliesTo xmlns:wsp=\"http://schemas.xmlsoap.org/ws/2004/09/policy\"><wsa:EndpointReference " +
                                                  "xmlns:wsa=\"http://schemas.xmlsoap.org/ws/2004/08/addressing\"><wsa:Address>https://" +
                                                  Environment.MachineName +
                                                  "/vbecs</wsa:Address></wsa:EndpointReference></wsp:AppliesTo><ns:Issuer><wsa:Address " +
                                                  "xmlns:wsa=\"http://schemas.xmlsoap.org/ws/2004/08/addressing\">https://DNS            /Issuer/smtoken/SAML2</wsa:Address>" +
                                                  "</ns:Issuer><ns:RequestType>http://schemas.xmlsoap.org/ws/2005/02/trust/Validate</ns:RequestType>" +
                                                  "</ns:RequestSecurityToken></soapenv:Body></soapenv:Envelope>";

        public SamlTokenProvider()
        {
            // A null setting keeps the value that the field initializer read.
            _samlServer = GlobalContext.Instance().AppSettingsReader.GetValue<string>(ApplicationNames.Vbecs, "SAML_URL") ?? _samlServer;
        }

        public string GetToken(IntPtr? parentWindow = null)
        {
            var samlProviderHttpClient = new SamlProviderHttpClient();
            // new Uri throws if SAML_URL is missing or is not an absolute URI. The new client
            // created on each call re-reads TokenFilter.
            return samlProviderHttpClient.GetToken(new Uri(_samlServer), _iamPostMessage, parentWindow);
        }
    }
}
