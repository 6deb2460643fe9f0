/*
 * Authenticates users against a VistA server and reports server info. All three Authenticate
 * overloads convert the request's endpoint DTO to a VbecsEndPoint and delegate to the VistA user
 * repository. Any exception, including a null endpoint, is turned into a response whose first
 * argument is null and whose error is ServerResponseInvalid with the exception message. Callers
 * therefore receive failures as values, not exceptions. GetServerInfo has no such catch.
 */
using System;
using VBECS.Common2.Dto.VbecsEndPoint;
using VBECS.Common2.Dto.VistALink;
using VBECS.Common2.ServiceContract;
using VBECS.Domain.AppServices;
using VBECS.Domain.Entities;
using VBECS.Domain.RepositoryContracts;
using Unity;

namespace VBECS.Domain.Services
{
    internal class VistAAuthenticationService : ServiceBase, IVistAAuthenticationService
    {
        private readonly IVistAUserRepository _vistAUserRepository;
        private readonly IVistAServerInfoFinder _vistAServerInfoFinder;

        public VistAAuthenticationService(IRequestContext requestContext, IUnityContainer container,
            IVistAUserRepository vistAUserRepository, IVistAServerInfoFinder vistAServerInfoFinder) : base(requestContext,
            container)
        {
            _vistAUserRepository = vistAUserRepository;
            _vistAServerInfoFinder = vistAServerInfoFinder;
        }


        public AuthenticationResponceDto Authenticate(AVAuthenticationRequestDto request)
        {
            try
            {
                // Building the endpoint inside the try means a missing request.EndPoint is also
                // reported as ServerResponseInvalid.
                var endPoint = new VbecsEndPoint(request.EndPoint.PortNumber, request.EndPoint.Address);

                return _vistAUserRepository.GetUserByAV(request.Access, request.Verify, request.RequestVerifyChange, endPoint);
            }
            catch (Exception ex)
            {
                return new AuthenticationResponceDto(null,
                    new AuthenticationError(AuthenticationErrorEnum.ServerResponseInvalid, ex.Message));
            }
        }


        public AuthenticationResponceDto Authenticate(AVAuthenticationRequestDto2 request)
        {
            try
            {
                var endPoint = new VbecsEndPoint(request.EndPoint.PortNumber, request.EndPoint.Address);

                // This request type carries the new verify value itself and passes it in the
                // position where the first overload passes RequestVerifyChange.
                return _vistAUserRepository.GetUserByAV(request.Access, request.Verify, request.NewVerify, endPoint);
            }
            catch (Exception ex)
            {
                return new AuthenticationResponceDto(null,
                    new AuthenticationError(AuthenticationErrorEnum.ServerResponseInvalid, ex.Message));
            }
        }


        public AuthenticationResponceDto Authenticate(TokenAuthenticationRequestDto request)
        {
            try
            {
                var endPoint = new VbecsEndPoint(request.EndPoint.PortNumber, request.EndPoint.Address);

                // Token logins send only the token and endpoint; access and verify values are not
                // used.
                return _vistAUserRepository.GetUserByToken(request.Token, endPoint);
            }
            catch (Exception ex)
            {
                return new AuthenticationResponceDto(null,
                    new AuthenticationError(AuthenticationErrorEnum.ServerResponseInvalid, ex.Message));
            }
        }


        public VistAServerInfoDto GetServerInfo(VbecsEndPointDto vistAEndPoint)
        {
            // Exceptions from the finder are not caught here and reach the caller.
            return _vistAServerInfoFinder.GetServerInfo(vistAEndPoint);
        }
    }
}
