/*
 * Request to authenticate with a token string instead of access and verify strings, aimed at the
 * given end point.
 */
using VBECS.Common2.Dto.VbecsEndPoint;
using VBECS.Common2.Message;

namespace VBECS.Common2.Dto.VistALink
{
    public class TokenAuthenticationRequestDto : DtoBase
    {
        public TokenAuthenticationRequestDto(string token, VbecsEndPointDto endPoint)
        {
            Token = token;
            EndPoint = endPoint;
        }

        public string Token { get; }
        public VbecsEndPointDto EndPoint { get; }
    }
}
