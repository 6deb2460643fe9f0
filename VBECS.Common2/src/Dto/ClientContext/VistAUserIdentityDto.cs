/*
 * Serializable VistA user identity, built either from raw parts or by copying another
 * IVistAUserIdentity into DTO forms.
 */
using System;
using System.ServiceModel;
using VBECS.Common2.ClientContext;
using VBECS.Common2.Dto.VbecsEndPoint;
using VBECS.Common2.Dto.VistALink;
using VBECS.Common2.Message;
using VBECS.Shared.Contracts;
using VBECS.Shared.Contracts.VistALink;

namespace VBECS.Common2.Dto.ClientContext
{
    public class VistAUserIdentityDto : DtoBase, IVistAUserIdentity
    {
        /// <summary>
        /// Keeps the given token and endpoint objects as they are. ServerInfo stays null, because
        /// this constructor has no way to set it.
        /// </summary>
        public VistAUserIdentityDto(String duz, String name, IAuthenticationToken token, IVbecsEndPoint endPoint)
        {
            Duz = duz;
            Name = name;
            Token = token;
            EndPoint = endPoint;
        }

        public String Name { get; }
        public String Duz { get; }
        public IAuthenticationToken Token { get; }
        public IVbecsEndPoint EndPoint { get; }
        public IVistaLinkServerSetupAndIntroInfo ServerInfo { get; }

        /// <summary>
        /// Copy path: each nested member is rebuilt as its DTO counterpart, and a null source
        /// member stays null.
        /// </summary>
        public VistAUserIdentityDto(IVistAUserIdentity vistAUserIdentity)
        {
            Duz = vistAUserIdentity.Duz;
            Name = vistAUserIdentity.Name;
            Token = vistAUserIdentity.Token == null ? null : new AuthenticationTokenDto(vistAUserIdentity.Token);
            // The endpoint is rebuilt from only its port, address and address type.
            EndPoint = vistAUserIdentity.EndPoint == null
                ? null
                : new VbecsEndPointDto(vistAUserIdentity.EndPoint.PortNumber, vistAUserIdentity.EndPoint.Address,
                    vistAUserIdentity.EndPoint.AddressType);
            ServerInfo = vistAUserIdentity.ServerInfo == null
                ? null
                : new VistAServerInfoDto(vistAUserIdentity.ServerInfo);
        }
    }
}
