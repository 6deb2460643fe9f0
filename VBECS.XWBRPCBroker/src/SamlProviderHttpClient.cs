/*
 * Obtains a SAML token over mutual TLS. GetToken offers the time-valid user certificates whose
 * issuer matches the TokenFilter setting, lets the user choose one in a dialog, and posts the
 * request body to the server with that certificate. It blocks on SendRequestAsync and
 * GetResponseString, validates the reply through Saml, and returns the reply with line breaks
 * removed. A cancelled dialog yields null; every other failure is logged and rethrown.
 */
using System;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using VBECS.Shared.AppServices;
using VBECS.Shared.Contracts;

namespace renrelio.VBECS.XWBRPCBroker
{
    public class SamlProviderHttpClient
    {
        private readonly ILogger _logger = LogManager.Instance().LoggerLocator.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        // Filter for certificates passed to UI 
        private readonly string _certsFilter = GlobalContext.Instance().AppSettingsReader.GetValue<string>(ApplicationNames.Vbecs, "TokenFilter");

        public string GetToken(Uri url, string iamMessagePart, IntPtr? parentWindow = null)
        {
            try
            {
                // Certificates are attached by hand below, and redirects, cookies and Windows
                // credentials are turned off, so only the chosen client certificate authenticates
                // the request.
                var handler = new WebRequestHandler
                {
                    UseDefaultCredentials = false,
                    AllowAutoRedirect = false,
                    UseCookies = false,
                    ClientCertificateOptions = ClientCertificateOption.Manual
                };

                var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
                // OpenExistingOnly throws instead of creating the personal store when it is
                // absent.
                store.Open(OpenFlags.OpenExistingOnly);

                // With validOnly false, certificates that fail chain validation are kept; only the
                // validity period is checked against the current time.
                var certificates = store.Certificates.Find(X509FindType.FindByTimeValid, DateTime.Now, false);

                var certCollection = new X509Certificate2Collection();
                foreach (var cert in certificates)
                {
                    // Only certificates whose issuer string begins with the configured TokenFilter
                    // value are offered to the user.
                    if (cert.Issuer.StartsWith(_certsFilter))
                    {
                        certCollection.Add(cert);
                    }
                }

                if (certCollection.Count == 0)
                {
                    throw new ApplicationException("No user certificates are available.");
                }

                // Choose a certificate to send
                var selectedCertificate = parentWindow == null
                    ? X509Certificate2UI.SelectFromCollection(certCollection,
                        "Test Certificate Select", "Select a certificate from the following list to get information on that certificate",
                        X509SelectionFlag.SingleSelection)
                    : X509Certificate2UI.SelectFromCollection(certCollection,
                        "Test Certificate Select", "Select a certificate from the following list to get information on that certificate",
                        X509SelectionFlag.SingleSelection, parentWindow.Value);

                // An empty selection means the user closed the dialog; null tells the caller to
                // stop without raising an error.
                if (selectedCertificate.Count == 0)
                {
                    return null;
                }

                // SingleSelection returns at most one certificate, so the last item is the chosen
                // one.
                handler.ClientCertificates.Add(selectedCertificate[selectedCertificate.Count - 1]);

                var sendRequestAsync = SendRequestAsync(url.AbsoluteUri, iamMessagePart, handler);

                // Transport failures arrive here as a synthesized 500 response, so this throws
                // HttpRequestException for them as well as for real error statuses.
                sendRequestAsync.Result.EnsureSuccessStatusCode();
                var responseString = GetResponseString(sendRequestAsync.Result).Result;

                // GetResponseString returns null when reading fails, and this check catches that
                // along with an empty body.
                if (string.IsNullOrEmpty(responseString))
                {
                    throw new ApplicationException("Failed to receive data or no data was received");
                }

                var saml = new Saml(responseString);

                if (!saml.AuthenticationStatus)
                {
                    throw new ApplicationException(String.Format("Invalid IAM token received {0}", Environment.NewLine) +
                                                   String.Format("reason: {0}{1}status code: {2}",
                                                       saml.FailureReason ?? "<none>", Environment.NewLine, saml.StatusCode));
                }

                // Stripping line breaks keeps the token on a single line before it is packed into
                // XusEssoValidate.
                return responseString.Replace("\r", string.Empty).Replace("\n", String.Empty); //re-sanitize the generated token
            }
            catch (Exception ex)
            {
                _logger.Warn("Failed to get IAM token: " + ex.Message);
                // throw; keeps the original stack trace, so callers see the underlying exception
                // after it is logged.
                throw;
            }
        }

        private static async Task<string> GetResponseString(HttpResponseMessage msgResponseMessage)
        {
            try
            {
                return await msgResponseMessage.Content.ReadAsStringAsync();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                return null;
            }
        }

        /// <summary>
        /// Posts the content as ASCII text/plain and does not throw for request failures: any
        /// exception from PostAsync becomes a response with status 500 and the exception message as
        /// its reason phrase.
        /// </summary>
        private static async Task<HttpResponseMessage> SendRequestAsync(string serverAddress, string content, WebRequestHandler handler)
        {
            // Disposing the HttpClient also disposes the handler passed to it, so each handler
            // serves one request.
            using (var client = new HttpClient(handler))
            {
                // A response larger than 256000 bytes fails while being buffered, and that failure
                // ends in the 500 branch below.
                client.MaxResponseContentBufferSize = 256000;
                client.DefaultRequestHeaders.Add("User-Agent", "Mozilla/5.0 (Windows NT 6.1; Win64; x64; Trident / 7.0; rv: 11.0) like Gecko");
                client.DefaultRequestHeaders.Add("Connection", "Keep-Alive");
                client.DefaultRequestHeaders.ExpectContinue = true;

                var stringContent = new StringContent(content, Encoding.ASCII, "text/plain");

                HttpResponseMessage responseMessage = null;
                try
                {
                    // ConfigureAwait(false) keeps the continuation off the caller's
                    // synchronization context, which GetToken blocks with Result.
                    responseMessage = await client.PostAsync(serverAddress, stringContent).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    if (responseMessage == null)
                    {
                        responseMessage = new HttpResponseMessage();
                    }

                    responseMessage.StatusCode = System.Net.HttpStatusCode.InternalServerError;
                    responseMessage.ReasonPhrase = $"RestHttpClient.SendRequest failed: {ex.Message}";
                }

                return responseMessage;
            }
        }
    }
}
