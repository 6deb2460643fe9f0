/*
 * Fetches a VistA server's setup and intro details by opening a RpcBrokerServerInfo connection and
 * copying its six fields into a DTO. Storing server info is not supported.
 */
using VBECS.Common2.Dto.VbecsEndPoint;
using VBECS.Common2.Dto.VistALink;
using VBECS.Domain.RepositoryContracts;
using VBECS.VistALinkRepository.Services;


namespace VBECS.VistALinkRepository.RepositoryConcrete {
    class ServerInfoFinder : IVistAServerInfoFinder {
        public VistAServerInfoDto GetServerInfo(VbecsEndPointDto vistAEndPoint) {
            // A new broker per call means captured server info never carries over between lookups.
            var broker = new RpcBrokerServerInfo();
            var result = broker.GetServerInfo(vistAEndPoint);

            return new VistAServerInfoDto(result.ServerName, result.Volume, result.Uci, result.Device, result.NumberOfAttempts, result.IntroText);
        }

        public void AddServerInfo(VbecsEndPointDto vistAEndPoint, VistAServerInfoDto serverInfo) {
            throw new System.NotImplementedException();
        }
    }
}
