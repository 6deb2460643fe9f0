/*
 * Bulk-load entry points that copy migrated data into this system. Most Insert methods ignore a
 * null argument and otherwise pass the whole collection to one repository, then return an empty
 * DTO. This means a caller cannot tell a skipped call from one that stored data. Divisions take a
 * different path: each is rebuilt as a domain aggregate from its attribute states and added to the
 * domain session. The repositories do not use that session. GetUsersPrincipals is the only read,
 * returning principals from the VBECS user repository. Access is decided by the inherited role
 * check.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Practices.ObjectBuilder2;
using Unity;
using VBECS.Common2.Dto.VistALink;
using VBECS.Common2.Message;
using VBECS.Common2.ServiceContract.Migration;
using VBECS.CQRS.Domain;
using VBECS.Domain.AppServices;
using VBECS.Domain.DomainModels.Division;
using VBECS.Domain.RepositoryContracts;
using VBECS.Domain.Services;
using Division = VBECS.Domain.DomainModels.Division.Division;
using VbecsEndPoint = VBECS.Domain.Entities.VbecsEndPoint;

namespace VBECS.Domain.Services.Migration
{
    public class MigrationService : ServiceBase, IMigrationService
    {
        /// <summary>
        /// Used only by InsertDivisions, which adds the rebuilt Division aggregates here.
        /// </summary>
        private readonly ISession _domainSession;
        private readonly IDivisionRepository _divisionRepository;
        private readonly IVistAUserRepository _vistAUserRepository;
        private readonly IAccessionAreaRepository _accessionAreaRepository;
        private readonly IGlobalConfigurationRepository _configurationRepository;
        private readonly IVbecsUserRepository _vbecsUserRepository;
        private readonly INationalFacilityRepository _facilityRepository;
        private readonly ITimeZonesRepository _timeZonesRepository;
        private readonly IVistaDivisionRepository _vistaDivisionRepository;
        private readonly IVbecsUserRolesRepository _userRolesRepository;
        /// <summary>
        /// Receives VistA server information together with the endpoint it belongs to.
        /// </summary>
        private readonly IVistAServerInfoFinder _vistAServerInfoFinder;

        public MigrationService(IRequestContext requestContext, IUnityContainer container, ISession domainSession, 
            IDivisionRepository divisionRepository,
            IAccessionAreaRepository accessionAreaRepository,
            IGlobalConfigurationRepository configurationRepository,
            IVbecsUserRepository vbecsUserRepository,
            INationalFacilityRepository facilityRepository,
            IVbecsUserRolesRepository userRolesRepository,
            ITimeZonesRepository timeZonesRepository,
            IVistaDivisionRepository vistaDivisionRepository,
            IVistAUserRepository vistAUserRepository,
            IVistAServerInfoFinder vistAServerInfoFinder)
            : base(requestContext, container)
        {
            _domainSession = domainSession;
            _divisionRepository = divisionRepository;
            _accessionAreaRepository = accessionAreaRepository;
            _configurationRepository = configurationRepository;
            _vbecsUserRepository = vbecsUserRepository;
            _facilityRepository = facilityRepository;
            _timeZonesRepository = timeZonesRepository;
            _vistaDivisionRepository = vistaDivisionRepository;
            _vistAUserRepository = vistAUserRepository;
            _userRolesRepository = userRolesRepository;
            _vistAServerInfoFinder = vistAServerInfoFinder;
        }

        public DtoUnassigned InsertServerInfo(Common2.Dto.VbecsEndPoint.VbecsEndPointDto vistAEndPoint, VistAServerInfoDto serverInfo)
        {
            // Both arguments are required; if either is null, nothing is stored and the call still
            // returns an empty DTO.
            if (serverInfo != null && vistAEndPoint != null)
            {
                _vistAServerInfoFinder.AddServerInfo(vistAEndPoint, serverInfo);
            }
            return new DtoUnassigned();
        }

        public DtoUnassigned InsertUserRoles(IList<Common2.Dto.User.UserRoleDto> items)
        {
            if (items != null)
            {
                // The list is forwarded unchanged, so an empty list still reaches the repository.
                _userRolesRepository.AddUserRoles(items);
            }
            return new DtoUnassigned();
        }

        public DtoUnassigned InsertVistAUsers(IEnumerable<VistaUserDto> items)
        {
            if (items != null)
            {
                _vistAUserRepository.AddUsers(items);
            }
            return new DtoUnassigned();
        }

        public DtoUnassigned InsertVbecsUsers(IList<Common2.Dto.User.UserEditDto> items)
        {
            if (items != null)
            {
                _vbecsUserRepository.AddUsers(items);
            }
            return new DtoUnassigned();
        }

        public DtoUnassigned InsertAccessionAreas(IEnumerable<AccessionAreaDto> items)
        {
            if (items != null)
            {
                _accessionAreaRepository.AddAccessionAreas(items);
            }
            return new DtoUnassigned();
        }

        public IEnumerable<Common2.Dto.ClientContext.PrincipalDto> GetUsersPrincipals()
        {
            // AsEnumerable only changes the static type of the repository's result; it neither
            // copies nor filters it.
            return _vbecsUserRepository.GetUsersPrincipals().AsEnumerable();
        }

        public DtoUnassigned InsertPrincipals(IEnumerable<Common2.Dto.ClientContext.PrincipalDto> principals)
        {
            if (principals != null)
            {
                _vbecsUserRepository.AddPrincipals(principals);
            }
            return new DtoUnassigned();
        }

        public DtoUnassigned InsertFacilities(IEnumerable<Common2.Dto.Divisions.FacilityDto> facilities)
        {
            if (facilities != null)
            {
                _facilityRepository.AddFacilities(facilities);
            }
            return new DtoUnassigned();
        }

        public DtoUnassigned InsertDivisions(IEnumerable<Common2.Dto.Divisions.AdminDivisionDto> divisions)
        {
            if (divisions != null)
            {
                // This ForEach extension runs the action on each division immediately, one at a
                // time.
                divisions.ForEach(
                x =>
                {
                    // A division without attributes is skipped silently, and the remaining
                    // divisions are still processed.
                    if (x.DivisionAtributes == null)
                        return;

                    var divisionStates = new List<IDivisionState>();

                    if (x.DivisionAtributes.VbecsDivisionFields != null)
                    {
                        var vbecsDivision = x.DivisionAtributes?.VbecsDivisionFields;
                        // VBECS-specific fields become a DivisionIsDefined state. A label printer
                        // endpoint DTO is turned into a domain VbecsEndPoint, while a missing one
                        // stays null.
                        divisionStates.Add(new DivisionIsDefined(vbecsDivision.ReportPrinter,
                            vbecsDivision.NationalFacilityId, vbecsDivision.LockInactivityTimeout,
                            vbecsDivision.AccessionAreaId,
                            vbecsDivision.LabelPrinterEndPoint == null
                                ? null
                                : new VbecsEndPoint(vbecsDivision.LabelPrinterEndPoint.PortNumber,
                                    vbecsDivision.LabelPrinterEndPoint.Address), vbecsDivision.ObserveDst,
                            vbecsDivision.TimeZoneId, vbecsDivision.IsFullService,
                            vbecsDivision.LabelPrinterUseIndicator));
                    }

                    // A mapping target adds a DivisionIsMapped state. A division that has both
                    // VBECS fields and a mapping therefore carries two states.
                    if (x.DivisionAtributes.MappedTo.HasValue)
                    {
                        divisionStates.Add(new DivisionIsMapped(x.DivisionAtributes.MappedTo.Value));
                    }
                    // A division with neither VBECS fields nor a mapping ends with zero states and
                    // is not added. For example, attributes with VbecsDivisionFields null and
                    // MappedTo empty produce nothing.
                    if (divisionStates.Count > 0)
                    {
                        // The aggregate keeps the id and version from the migrated attributes,
                        // with the code and name taken from the outer DTO.
                        var division = new Division(x.DivisionAtributes.Id, x.DivisionCode, x.DivisionName, divisionStates,
                            x.DivisionAtributes.Version);

                        _domainSession.Add(division);
                    }
                });
            }
            return new DtoUnassigned();
        }

        /// <summary>
        /// Defers to the base check: the caller needs an OS identity and a System or SystemManager
        /// role.
        /// </summary>
        public override bool CheckAccessCore()
        {
            return base.CheckAccessCore();
        }

        public DtoUnassigned InsertTimeZones(IEnumerable<Common2.Dto.Divisions.TimeZoneDto> items)
        {
            if (items != null)
            {
                // Time zones go straight to the repository; no domain aggregate is built for them.
                _timeZonesRepository.AddTimeZones(items);
            }
            return new DtoUnassigned();
        }

        public DtoUnassigned InsertVistaDivisions(IEnumerable<VistaDivisionDto> items)
        {
            if (items != null)
            {
                // VistA divisions go straight to their repository, unlike InsertDivisions, which
                // builds domain aggregates.
                _vistaDivisionRepository.AddDivisions(items);
            }
            return new DtoUnassigned();
        }
    }
}
