/*
 * Builds division views for administration from two stores: divisions defined in VBECS, and mapped
 * divisions that point at one VBECS division through a division code in MappedTo. Each lookup
 * reads both sets from the static finder, resolves each mapped division's parent by a
 * case-insensitive code match, and fetches label printer endpoints through the injected endpoint
 * repository. Display names come from an optional VistA division list, and VistA divisions with no
 * VBECS record can be added as bare entries. The remaining methods return inactive division ids by
 * code, mapped child ids for a parent, or plain VbecsDivision objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using Microsoft.Practices.ObjectBuilder2;
using VBECS.Common2.Dto.Divisions;
using VBECS.Common2.Dto.User;
using VBECS.Common2.Message;
using VBECS.Domain.DomainModels.Division;
using VBECS.Domain.Entities;
using VBECS.Domain.Entities.Divisions;
using VBECS.Domain.RepositoryContracts;
using VBECS.LegacyRepository.Entity;
using VBECS.RepositoryDomain.Interfaces;
using Division = VBECS.Domain.DomainModels.Division.Division;
namespace VBECS.LegacyRepository.Repository
{
    /// <summary>
    ///     Legacy repository for divisions.
    /// </summary>
    internal class DivisionRepository : IDivisionRepository
    {
        private readonly IVbecsEndPointRepository _endPointRepository;

        /// <summary>
        ///     Initializes a new instance of the <see cref="DivisionRepository" /> class.
        /// </summary>
        public DivisionRepository(IVbecsEndPointRepository endPointRepository)
        {
            // The endpoint repository is used by every read that builds printer details, so it is
            // required up front.
            if (endPointRepository == null)
            {
                throw new ArgumentNullException("endPointRepository");
            }

            _endPointRepository = endPointRepository;
        }

        /// <summary>
        /// Retrieve division from the legacy DB. 
        /// Substitutes the k-divisions with trake-divisions.
        /// </summary>
        public AdminDivisionDto GetDivisionForAdministration(Guid id, IList<Common2.Dto.VistALink.VistaDivisionDto> vistaDivisions = null)
        {
            // All VBECS divisions are loaded here, inactive ones included, but only active mapped
            // divisions are kept. An id that belongs only to an inactive mapped division therefore
            // ends in the exception below.
            var vbecsDivisions = VbecsDivisionFinder.FindVbecsDivisions().ToList();
            var mappedDivisions = VbecsDivisionFinder.FindMappedDivisions().Where(x => x.IsActive).ToList();

            string divisionCode = null;

            // The id is looked up in both sets; SingleOrDefault throws if either set holds the id
            // twice.
            var mappedDivision = mappedDivisions.SingleOrDefault(x => x.Id == id);
            var definedInVbecs = vbecsDivisions.SingleOrDefault(m => m.Id == id);

            // The id must match a VBECS division or an active mapped division.
            if (mappedDivision == null && definedInVbecs == null)
            {
                throw new BusinessException(BusinessExceptionEnum.GlobalDao, "No VBECS division was found by provided Guid [" + id + "]");
            }

            if (mappedDivision != null)
            {
                divisionCode = mappedDivision.DivisionCode;
            }

            VbecsDivisionFields vbecsFields = null;

            if (definedInVbecs != null)
            {
                // If the id is found in both sets, the VBECS division code replaces the mapped
                // one.
                divisionCode = definedInVbecs.DivisionCode;
                var users = VbecsUserFinder.AllActiveInDivision(definedInVbecs.DivisionCode);

                var endPoint = _endPointRepository.GetById(definedInVbecs.LabelPrinterEndPointId);

                // The child list holds active mapped divisions whose MappedTo equals this code,
                // ignoring case, each carrying its own id and this parent's id. Single throws when
                // a child's MappedTo matches no VBECS division or more than one. Users keep this
                // division's id with each user's name, role and DUZ.
                vbecsFields = new VbecsDivisionFields(
                    definedInVbecs.DivisionName,
                    definedInVbecs.IsFullService,
                    definedInVbecs.NationalFacilityId,
                    definedInVbecs.AccessionAreaId,
                    definedInVbecs.LockInactivityTimeout,
                    endPoint == null ? null : new Common2.Dto.VbecsEndPoint.VbecsEndPointDto(endPoint.PortNumber, endPoint.Address, endPoint.AddressType),
                    definedInVbecs.LabelPrinterUseIndicator,
                    definedInVbecs.ReportPrinter,
                    definedInVbecs.ObserverDst,
                    definedInVbecs.TimeZoneId,
                    Division.LockInactivityTimeoutMin,
                    Division.LockInactivityTimeoutMax,

                    mappedDivisions.Where(x => string.Equals(x.MappedTo, definedInVbecs.DivisionCode, StringComparison.InvariantCultureIgnoreCase)).Select(
                            y => new AdminDivisionDto(
                                y.DivisionCode,
                                loockup_divisoin_name_from_vista(y.DivisionCode, vistaDivisions),
                                new AdminDivisionAtributes(y.Id, vbecsDivisions.Single(z => string.Equals(z.DivisionCode, y.MappedTo, StringComparison.InvariantCultureIgnoreCase)).Id, null, null)))
                        .ToList<AdminDivisionDto>(),

                    users.Select(user => new DivisionUser(id, user.Key.Id, user.Key.Name, user.Value.Name, (UserRoleTypeEnum)user.Value.Id, user.Key.VistAUserName, user.Key.Duz))
                    .ToList<DivisionUser>());
            }

            // The name stays null when no VistA list is given or when no VistA entry has this
            // code.
            var divisionName = loockup_divisoin_name_from_vista(divisionCode, vistaDivisions);

            // MappedTo is set only for a mapped division, and its parent is found again by code.
            // VBECS fields and the row version are present only for a VBECS division.
            return new AdminDivisionDto(
                    divisionCode,
                    divisionName,
                    new AdminDivisionAtributes(
                        id,
                        mappedDivision == null ? null : (Guid?)vbecsDivisions.Single(y => string.Equals(y.DivisionCode, mappedDivision.MappedTo, StringComparison.InvariantCultureIgnoreCase)).Id,
                        vbecsFields,
                        definedInVbecs?.RowVersion));
        }

        /// <summary>
        /// Get all details about all divisions and their sub-divisions.
        /// </summary>
        public IEnumerable<AdminDivisionDto> GetDivisionsForAdmin(IList<Common2.Dto.VistALink.VistaDivisionDto> vistaDivisions)
        {
            // Only active VBECS divisions are kept, so a mapped division's parent must also be
            // active.
            var vbecsDivisions = VbecsDivisionFinder.FindVbecsDivisions()
                .Where(x => x.IsActive).ToList();
            // Each active mapped division becomes a child entry with its parent id. Single throws
            // if the parent code has no active VBECS division or matches more than one.
            var mappedDivisions = VbecsDivisionFinder.FindMappedDivisions().ToList()
                .Where(x => x.IsActive).Select(x => new AdminDivisionDto(x.DivisionCode, loockup_divisoin_name_from_vista(x.DivisionCode, vistaDivisions),
                    new AdminDivisionAtributes(x.Id, vbecsDivisions.Single(y => string.Equals(y.DivisionCode, x.MappedTo, StringComparison.InvariantCultureIgnoreCase)).Id, null, x.RowVersion)))
                .ToList();
            // Children are grouped by parent id. For example, children 500A and 500B mapped to 500
            // form one group keyed by the id of 500.
            var mappedGroups = mappedDivisions
                .GroupBy(d => d.DivisionAtributes.MappedTo, d => d,
                    (key, g) => new { ParentId = key, MappedDivisions = g });

            // Each active VBECS division makes one endpoint lookup, one per row.
            var result = vbecsDivisions.Select(x =>
            {
                var endPoint = _endPointRepository.GetById(x.LabelPrinterEndPointId);

                // The child list is null, not empty, when no group matches this division. No users
                // are loaded in this bulk view.
                var vbecsFields = new VbecsDivisionFields(
                    x.DivisionName,
                    x.IsFullService,
                    x.NationalFacilityId,
                    x.AccessionAreaId,
                    x.LockInactivityTimeout,
                    endPoint == null ? null : new Common2.Dto.VbecsEndPoint.VbecsEndPointDto(endPoint.PortNumber, endPoint.Address, endPoint.AddressType),
                    x.LabelPrinterUseIndicator,
                    x.ReportPrinter,
                    x.ObserverDst,
                    x.TimeZoneId,
                    Division.LockInactivityTimeoutMin,
                    Division.LockInactivityTimeoutMax,
                    mappedGroups.SingleOrDefault(g => g.ParentId == x.Id)?.MappedDivisions.ToList<AdminDivisionDto>(),
                    null);

                return new AdminDivisionDto(
                    x.DivisionCode,
                    loockup_divisoin_name_from_vista(x.DivisionCode, vistaDivisions),
                    new AdminDivisionAtributes(x.Id, null, vbecsFields, x.RowVersion));
            }).ToList();

            // Mapped divisions are also added as top-level entries after their parents, so each
            // appears both nested and in the flat list.
            mappedDivisions.ForEach(m => result.Add(m));

            // VistA-only divisions go last, after VBECS and mapped entries.
            return append_undefined_divisions_from_vista(result, vistaDivisions);
        }

        /// <summary>
        /// Codes are compared exactly, so case matters here. The result is null if the list is null
        /// or nothing matches, and SingleOrDefault throws if two VistA entries share the code.
        /// </summary>
        private string loockup_divisoin_name_from_vista(string divCode, IList<Common2.Dto.VistALink.VistaDivisionDto> vistaDivisions)
        {
            return vistaDivisions?.SingleOrDefault(v => v.Id == divCode)?.Name;
        }

        /// <summary>
        /// 1. Go over the list of divisions received from VISTA
        /// 2. for missing divisions creat AdminDivisionDto with DivisionAtributes empty
        /// Returns: merge list of both VBECS and VISTA divisions.
        /// </summary>
        public IEnumerable<AdminDivisionDto> append_undefined_divisions_from_vista(IList<AdminDivisionDto> vbecsDivisions, IList<Common2.Dto.VistALink.VistaDivisionDto> vistaDivisions)
        {
            // With no VistA list, the input list is returned as it is.
            if (vistaDivisions == null)
            {
                return vbecsDivisions;
            }

            // A VistA entry is added when its Id matches no DivisionCode exactly. For example,
            // with codes 500 and 500A already present and VistA ids 500 and 589, only 589 is
            // added. The passed list is changed in place and then returned.
            vistaDivisions.Where(v => vbecsDivisions.All(l => l.DivisionCode != v.Id)).ForEach(x =>
            {
                vbecsDivisions.Add(new AdminDivisionDto(x.Id, x.Name, (AdminDivisionAtributes)null));
            });

            return vbecsDivisions;
        }

        /// <summary>
        /// Get all divisions that are defined in VBECS
        /// </summary>
        public IEnumerable<VbecsDivision> GetVbecsDivisions()
        {
            // Inactive divisions are included here, each division makes its own endpoint lookup,
            // and the endpoint entity is passed on as returned.
            return VbecsDivisionFinder.FindVbecsDivisions().Select(division => new VbecsDivision(
                division.Id,
                division.DivisionCode,
                division.DivisionName,
                division.IsActive,
                false,
                division.NationalFacilityId,
                division.LockInactivityTimeout,
                _endPointRepository.GetById(division.LabelPrinterEndPointId),
                division.ReportPrinter,
                division.AccessionAreaId,
                division.ObserverDst,
                division.TimeZoneId,
                division.RowVersion))
                .ToList<VbecsDivision>();
        }

        /// <summary>
        /// Get all mapped divisions by map-to division id.
        /// </summary>
        public IList<Guid> GetMappedDivisionIdsByMappedToId(Guid divisionId)
        {
            // A mapped division has no children, so its id gives null, not an empty list.
            if (VbecsDivisionFinder.FindMappedDivisionByGuid(divisionId) != null)
            {
                return null;
            }

            var mappedToDivisionCode = VbecsDivisionFinder.Single(divisionId).DivisionCode;

            // Codes are compared exactly here, unlike the case-insensitive parent matching above.
            // Only active children count, and the list is empty when none match.
            return VbecsDivisionFinder.FindMappedDivisions()
                .Where(d => d.IsActive && d.MappedTo == mappedToDivisionCode)
                .Select(d => d.Id)
                .ToList<Guid>();
        }

        /// <summary>
        /// A mapped division will be returned if the mapped division is inactive
        /// and its division code matches the one in the parameter.
        /// If none is found, null is returned.
        /// </summary>
        public Guid? FindMappedInactiveDivisionIdByCode(string divisionCode)
        {
            // Codes are compared ignoring case; SingleOrDefault throws if two inactive mapped
            // divisions share a code.
            var mappedDivision = VbecsDivisionFinder.FindMappedDivisions().SingleOrDefault(d => !d.IsActive && string.Equals(d.DivisionCode, divisionCode, StringComparison.InvariantCultureIgnoreCase));

            return mappedDivision?.Id;
        }

        /// <summary>
        /// Find a vbecsDivision that is inactive based off the passed in division code.
        /// If none is found, null is returned.
        /// </summary>
        public Guid? FindInactiveDivisionIdByCode(string divisionCode)
        {
            // The same lookup as the one above, over VBECS divisions, throwing if two inactive
            // ones share a code.
            var inactiveDivision = VbecsDivisionFinder.FindVbecsDivisions().SingleOrDefault(d => !d.IsActive && string.Equals(d.DivisionCode, divisionCode, StringComparison.InvariantCultureIgnoreCase));

            return inactiveDivision?.Id;
        }
    }
}
