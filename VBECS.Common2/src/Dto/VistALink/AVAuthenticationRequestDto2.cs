/*
 * Authentication request like AVAuthenticationRequestDto. Instead of a flag that asks for a verify
 * change, it carries the new verify string itself, together with the current pair and the end
 * point.
 */
using VBECS.Common2.Dto.VbecsEndPoint;
using VBECS.Common2.Message;

namespace VBECS.Common2.Dto.VistALink
{
    // Access/verify authentication that also changes the verify code
    public class AVAuthenticationRequestDto2 : DtoBase
    {
        public AVAuthenticationRequestDto2(string access, string verify, string newVerify, VbecsEndPointDto endPoint)
        {
            Access = access;
            Verify = verify;
            NewVerify = newVerify;
            EndPoint = endPoint;
        }

        public string Access { get; }
        public string Verify { get; }
        /// <summary>
        /// Stored as given; no comparison with Verify or other check is made here.
        /// </summary>
        public string NewVerify { get; }
        public VbecsEndPointDto EndPoint { get; }
    }
}
