/*
 * Reads VistA divisions, accession areas and users through repositories, and renews VistA tokens.
 * Every list result is materialised with ToList inside the call. CheckAccessCore keeps the base
 * check and adds a VistA login requirement: a missing identity, token or endpoint throws a
 * BusinessException instead of returning false.
 */
using System.Collections.Generic;
using VBECS.Common2.Dto.ClientContext;
using VBECS.Common2.Dto.VistALink;
using VBECS.Common2.Message;
using VBECS.Common2.ServiceContract;
using VBECS.Domain.AppServices;
using VBECS.Domain.RepositoryContracts;
using System.Linq;
using Unity;


namespace VBECS.Domain.Services
{
    public class VistALinkService : ServiceBase, IVistALinkService
    {
        private readonly IVistaDivisionRepository _vistaDivisionRepository;
        private readonly IAccessionAreaRepository _accessionAreaRepository;
        private readonly IVistAUserRepository _vistAUserRepository;

        public VistALinkService(IRequestContext requestContext, IUnityContainer container,
            IVistaDivisionRepository vistaDivisionRepository, IAccessionAreaRepository accessionAreaRepository,
            IVistAUserRepository vistAUserRepository) : base(requestContext, container)
        {
            _vistaDivisionRepository = vistaDivisionRepository;
            _accessionAreaRepository = accessionAreaRepository;
            _vistAUserRepository = vistAUserRepository;
        }


        public IEnumerable<VistaDivisionDto> GetDivisions()
        {
            // ToList runs the repository query now, inside the service call, so the caller gets a
            // finished list.
            return _vistaDivisionRepository.GetDivisions().ToList();
        }


        public IEnumerable<AccessionAreaDto> GetAccessionAreas()
        {
            // The areas are materialised into a list and handed back typed as a plain sequence.
            return _accessionAreaRepository.GetAccessionAreas().ToList().AsEnumerable();
        }


        public AuthenticationTokenDto ReNewToken(string token)
        {
            return _vistAUserRepository.ReNewToken(token);
        }


        public override bool CheckAccessCore()
        {
            // The base check runs first; if it fails, the method returns false before any VistA
            // identity check.
            if (!base.CheckAccessCore())
            {
                return false;
            }

            // The conditions are evaluated left to right and stop at the first true one. That
            // order lets the identity be tested for null before its Token and EndPoint are read.
            // An empty token string fails like a missing one.
            if (RequestContext.UserContext.VistAUserIdentity == null
                || RequestContext.UserContext.VistAUserIdentity.Token == null
                || string.IsNullOrEmpty(RequestContext.UserContext.VistAUserIdentity.Token.Token)
                || RequestContext.UserContext.VistAUserIdentity.EndPoint == null)
            {
                throw new BusinessException(BusinessExceptionEnum.AuthenticationRequired,
                    "Requested operation requires VistALink connection");
            }

            return true;
        }

        public IEnumerable<VistaUserDto> GetUsers()
        {
            return _vistAUserRepository.GetUsers().ToList();
        }
    }
}
