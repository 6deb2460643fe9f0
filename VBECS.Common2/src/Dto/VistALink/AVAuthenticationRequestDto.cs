/*
 * Request to authenticate with access and verify strings at a given end point. The
 * RequestVerifyChange flag travels with them, and every value is stored unchanged.
 */
using VBECS.Common2.Dto.VbecsEndPoint;
using VBECS.Common2.Message;

namespace VBECS.Common2.Dto.VistALink
{
    public class AVAuthenticationRequestDto : DtoBase
    {
        public AVAuthenticationRequestDto(string access, string verify, bool requestVerifyChange, VbecsEndPointDto endPoint)
        {
            Access = access;
            Verify = verify;
            RequestVerifyChange = requestVerifyChange;
            EndPoint = endPoint;
        }

        public string Access { get; }
        public string Verify { get; }
        public bool RequestVerifyChange { get; }
        public VbecsEndPointDto EndPoint { get; }
    }
}
