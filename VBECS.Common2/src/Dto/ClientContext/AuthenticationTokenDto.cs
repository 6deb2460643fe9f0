/*
 * Serializable snapshot of an authentication token, copied from any IAuthenticationToken or built
 * from a raw token string.
 */
using System;
using VBECS.Common2.ClientContext;
using VBECS.Common2.Message;

namespace VBECS.Common2.Dto.ClientContext
{
    public class AuthenticationTokenDto : DtoBase, IAuthenticationToken
    {
        public AuthenticationTokenDto(IAuthenticationToken token)
        {
            Expired = token.Expired;
            Token = token.Token;
        }

        /// <summary>
        /// A token built from a bare string always starts as not expired.
        /// </summary>
        public AuthenticationTokenDto(string token)
        {
            Expired = false;
            Token = token;
        }

        public Boolean Expired { get; }
        public String Token { get; }
    }
}
