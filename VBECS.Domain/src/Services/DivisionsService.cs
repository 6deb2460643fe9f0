/*
 * Handles division commands by loading a Division aggregate from the injected domain session by
 * id, or building new ones and adding them, and calling one state-changing method that takes the
 * command's ExpectedVersion. Each command handler returns an empty DtoUnassigned, and none of them
 * saves anything itself: changes reach storage only through the session. The query methods pass
 * straight through to the division repository, the time zone repository or the printers factory.
 * Handlers are independent, so no call order is required between them.
 */
using System;
using System.Collections.Generic;
using Microsoft.Practices.ObjectBuilder2;
using VBECS.Common2.Dto.Divisions;
using VBECS.Common2.Dto.VistALink;
using VBECS.Common2.ServiceContract;
using VBECS.CQRS.Domain;
using VBECS.CQRS.Domain.Exception;
using VBECS.Domain.AppServices;
using VBECS.Domain.DomainModels.Division;
using VBECS.Domain.Entities;
using VBECS.Domain.Factories;
using VBECS.Domain.RepositoryContracts;
using VBECS.Common2.Message;
using Unity;

namespace VBECS.Domain.Services
{
    public class DivisionsService : ServiceBase, IDivisionsService
    {
        private readonly IDivisionRepository _divisionRepository;
        private readonly ITimeZonesRepository _timeZonesRepository;
        private readonly ISession _domainSession;

        public DivisionsService(IRequestContext requestContext, IUnityContainer container,
            IDivisionRepository divisionRepository, ITimeZonesRepository timeZonesRepository, ISession domainSession)
            : base(requestContext, container)
        {
            _divisionRepository = divisionRepository;
            _timeZonesRepository = timeZonesRepository;
            _domainSession = domainSession;
        }


        public DtoUnassigned Handle(DefineDivisionCommand command)
        {
            // The new aggregate starts with exactly one state, a DivisionIsDefined built from the
            // command's settings. Its fifth argument is null and its last is false instead of
            // values from the command.
            var division = new Division(command.Id, command.DivisionCode, command.DivisionName, new List<IDivisionState>
            {
                new DivisionIsDefined(command.ReportPrinter, command.NationalFacilityId,
                    command.LockInactivityTimeout, command.AccessionAreaId, null, command.ObserveDst,
                    command.TimeZoneId, command.IsFullService, false)
            }, command.ExpectedVersion);

            // Adding registers the new aggregate with the session. Without this call the Division
            // built above is simply discarded.
            _domainSession.Add(division);

            return new DtoUnassigned();
        }

        public DtoUnassigned Handle(UndefineDivisionCommand command)
        {
            // Get looks the aggregate up by id; Undefine receives the expected version, which the
            // aggregate checks against its own.
            var division = _domainSession.Get<Division>(command.Id);

            division.Undefine(command.ExpectedVersion);
            return new DtoUnassigned();
        }

        public DtoUnassigned Handle(UndefineInvalidDivisionCommand command)
        {
            try
            {
                var division = _domainSession.Get<Division>(command.Id);
                division.UndefineInvalid(command.ExpectedVersion);
                return new DtoUnassigned();
            }
            catch (AggregateNotFoundException)
            {
                // A division that does not exist gives the same empty result as a successful
                // undefine, so repeating this command is harmless. Any other exception still
                // propagates.
                return new DtoUnassigned();
            }
        }

        public DtoUnassigned Handle(AssignNewDivisionFacilityCommand command)
        {
            var division = _domainSession.Get<Division>(command.Id);
            division.AssignNewDivisionFacility(command.NewFacilityId, command.ExpectedVersion);
            return new DtoUnassigned();
        }

        public DtoUnassigned Handle(AssignDivisionServiceTypeCommand command)
        {
            var division = _domainSession.Get<Division>(command.Id);

            division.AssignDivisionServiceType(command.IsFullService, command.ExpectedVersion);
            return new DtoUnassigned();
        }

        public DtoUnassigned Handle(AssignNewLockTimeoutCommand command)
        {
            var division = _domainSession.Get<Division>(command.Id);

            division.AssignNewLockTimeout(command.NewLockTimeout, command.ExpectedVersion);
            return new DtoUnassigned();
        }

        public DtoUnassigned Handle(ChangeLabelPrinterEndPointCommand command)
        {
            var division = _domainSession.Get<Division>(command.Id);

            // A null NewEndPoint is passed on as null; otherwise the DTO's port and address become
            // a domain VbecsEndPoint.
            division.ChangeLabelPrinterEndPoint(command.NewEndPoint == null
                ? null
                : new VbecsEndPoint(command.NewEndPoint.PortNumber, command.NewEndPoint.Address), command.ExpectedVersion);
            return new DtoUnassigned();
        }

        public DtoUnassigned Handle(AssignTimeSettingsCommand command)
        {
            var division = _domainSession.Get<Division>(command.Id);

            // The command's ObserveDts flag and time zone id are applied together in one call.
            division.AssignTimeSettings(command.ObserveDts, command.TimeZoneId, command.ExpectedVersion);
            return new DtoUnassigned();
        }

        public DtoUnassigned Handle(AssignAccessionAreaCommand command)
        {
            var division = _domainSession.Get<Division>(command.Id);

            division.AssignAccessionArea(command.NewAccessionAreaId, command.ExpectedVersion);
            return new DtoUnassigned();
        }

        public DtoUnassigned Handle(AssignReportPrinterCommand command)
        {
            var division = _domainSession.Get<Division>(command.Id);

            division.AssignReportPrinter(command.NewReportPrinter, command.ExpectedVersion);
            return new DtoUnassigned();
        }

        public DtoUnassigned Handle(SyncDivisionWithVistADataCommand command)
        {
            var division = _domainSession.Get<Division>(command.Id);

            // Syncing with VistA only changes the division's name to the VistA name; no other
            // setting is touched.
            division.AssignDivisionName(command.VistADivisionName, command.ExpectedVersion);
            return new DtoUnassigned();
        }

        public DtoUnassigned Handle(AssignOrdersMappingCommand command)
        {
            // New mappings are added first, each as a fresh Division whose only state is
            // DivisionIsMapped; removed ids are undefined afterwards. Every aggregate gets the
            // same command.ExpectedVersion. For example, two new mappings and one removed id give
            // two Add calls, then one Get and one Undefine.
            command.NewMappings.ForEach(m =>
            {
                var division = new Division(m.Id, m.DivisionCode, m.DivisionName, new List<IDivisionState>
                {
                    new DivisionIsMapped(m.MappedTo)
                }, command.ExpectedVersion);

                _domainSession.Add(division);
            });

            command.RemovedMappings.ForEach(r =>
            {
                // Each removed id must already exist in the session's store, since Get is called
                // here without a try block.
                var division = _domainSession.Get<Division>(r);

                division.Undefine(command.ExpectedVersion);
            });
            return new DtoUnassigned();
        }

        public AdminDivisionDto GetDivisionForAdministration(
            Guid id,
            IList<VistaDivisionDto> vistaDivisions = null)
        {
            // The optional VistA division list is passed through unchanged, null included.
            return _divisionRepository.GetDivisionForAdministration(id, vistaDivisions);
        }

        public IEnumerable<AdminDivisionDto> GetDivisionsForAdmin(
            IList<VistaDivisionDto> vistaDivisions = null)
        {
            return _divisionRepository.GetDivisionsForAdmin(vistaDivisions);
        }

        public IEnumerable<TimeZoneDto> GetTimeZones()
        {
            return _timeZonesRepository.GetTimeZones();
        }

        public DtoGeneric<IEnumerable<string>> GetReportPrinters()
        {
            // The installed printer names come from the factory at call time and are wrapped in a
            // generic DTO.
            return new DtoGeneric<IEnumerable<string>>(PrintersFactory.CreateInstalledPrinters());
        }

        public DtoGeneric<Guid?> FindInactiveDivisionIdByCode(string divisionCode)
        {
            var id = _divisionRepository.FindInactiveDivisionIdByCode(divisionCode);
            // Both branches wrap the same value: the found id, or null when no inactive division
            // has this code.
            return id.HasValue ? new DtoGeneric<Guid?>(id) : new DtoGeneric<Guid?>(null);
        }

        public DtoGeneric<Guid?> FindInactiveMappedDivisionIdByCode(string divisionCode)
        {
            // Same as the lookup above, but it uses the repository's mapped-division query.
            var id = _divisionRepository.FindMappedInactiveDivisionIdByCode(divisionCode);
            return id.HasValue ? new DtoGeneric<Guid?>(id) : new DtoGeneric<Guid?>(null);
        }
    }
}
