/*
 * Declares the WCF contract for authenticating against VistA. It has three Authenticate overloads
 * for different request DTOs and an operation that reads server information for a given endpoint.
 */
using System.ServiceModel;
using VBECS.Common2.Dto.VbecsEndPoint;
using VBECS.Common2.Dto.VistALink;

namespace VBECS.Common2.ServiceContract
{
    [ServiceContract]
    public interface IVistAAuthenticationService : IContract
    {
        [OperationContract]
        AuthenticationResponceDto Authenticate(AVAuthenticationRequestDto request);
        /// <summary>
        /// The later overloads take the Names AuthenticateChangeVerify and AuthenticateToken
        /// because WCF allows one operation per name. All three overloads return
        /// AuthenticationResponceDto.
        /// </summary>
        [OperationContract(Name = "AuthenticateChangeVerify")]
        AuthenticationResponceDto Authenticate(AVAuthenticationRequestDto2 request);
        [OperationContract(Name = "AuthenticateToken")]
        AuthenticationResponceDto Authenticate(TokenAuthenticationRequestDto request);
        [OperationContract]
        VistAServerInfoDto GetServerInfo(VbecsEndPointDto vistAEndPoint);
    }
}
