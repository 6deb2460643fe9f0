using System;

namespace VBECS.Common2.Message
{
    public enum ClientNoticeEnum
    {
        UpdateVistALinkToken,
        /// <summary>
        /// Alias of UpdateVistALinkToken; both names denote the same value.
        /// </summary>
        TokenRefreshed = UpdateVistALinkToken
    }

    /// <summary>
    /// Data the service sends back for the client to act on (e.g. the refreshed VistALink token); it is returned in <see cref="Response.ClientNotices"/>.
    /// </summary>
    public class ClientNotice
    {
        /// <summary>
        /// Value is the payload as a string, e.g. the refreshed token.
        /// </summary>
        public ClientNotice(ClientNoticeEnum type, String value)
        {
            Type = type;
            Value = value;
        }

        public ClientNoticeEnum Type { get; }
        public String Value { get; }
    }
}
