/*
 * Success data of an authentication: the token issued, the user's DUZ and name. It is held by
 * AuthenticationResponceDto.Result.
 */
using VBECS.Common2.Dto.ClientContext;

namespace VBECS.Common2.Dto.VistALink
{
    public class AuthenticationData
    {
        public AuthenticationData(AuthenticationTokenDto token, string duz, string name)
        {
            Token = token;
            Duz = duz;
            Name = name;
        }

        public AuthenticationTokenDto Token { get; }
        public string Duz { get; }
        public string Name { get; }
    }
}
