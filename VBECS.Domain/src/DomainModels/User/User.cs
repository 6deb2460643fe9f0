/*
 * Keeps a VBECS user as an event-sourced aggregate. Its identity comes from VistA (user name, DUZ)
 * and from Windows or Active Directory (login, name, email), and it also holds a list of division
 * roles. The public constructor packs its arguments into a UserCreatedEvent for ApplyChange, and
 * Apply(UserCreatedEvent) validates the required fields before copying them. Each command method
 * compares incoming data with current state, updates the property or the DivisionRoles list
 * itself, and raises one event per change, so a single call can raise several events. Warnings go
 * through _requestContext.Notifier, and that context is assigned only by the private constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Practices.ObjectBuilder2;
using VBECS.CQRS.Domain;
using VBECS.Common2.Dto.User;
using VBECS.Common2.Message;
using VBECS.Domain.AppServices;
using VBECS.Domain.Events;

namespace VBECS.Domain.DomainModels.User
{
    public class User : AggregateRoot
    {
        readonly IRequestContext _requestContext;
        private string _vistAUserName;
        private string _initials;
        private string _email;

        /// <summary>
        /// Assigns only the request context. The public constructor leaves it null, so the calls
        /// that add warnings need an instance built this way.
        /// </summary>
        private User(IRequestContext requestContext)
        {
            _requestContext = requestContext;
        }

        public User(Guid id, string vistAUserName, string duz, string
                    initials, string userNtLoginId, string name,
                    string email, IList<UserDivisionRole> divisionRoles)
        {
            // Records local time here, while the later events use DateTimeOffset.UtcNow.
            var userCreatedEvent = new UserCreatedEvent(id, DateTimeOffset.Now, vistAUserName,
                                                        duz, initials, userNtLoginId, name, email, divisionRoles);
            ApplyChange(userCreatedEvent);
        }

        void Apply(UserCreatedEvent e)
        {
            // Required fields are checked in this order, so the first empty one decides the
            // message. Email is optional, and DivisionRoles is not checked at all.
            if (string.IsNullOrEmpty(e.VistAUserName))
            {
                throw new BusinessException(BusinessExceptionEnum.Error,
                    "Failed to get user", new ArgumentException("VistA user name is required", "VistAUserName"));
            }

            if (string.IsNullOrEmpty(e.Name))
            {
                throw new BusinessException(BusinessExceptionEnum.Error,
                    "Failed to get user: " + e.VistAUserName,
                    new ArgumentException("User name is required", "Name"));
            }

            if (string.IsNullOrEmpty(e.Duz))
            {
                throw new BusinessException(BusinessExceptionEnum.Error,
                    "Failed to get user: " + e.VistAUserName,
                    new ArgumentException("VistA DUZ is required", "Duz"));
            }

            if (string.IsNullOrEmpty(e.Initials))
            {
                throw new BusinessException(BusinessExceptionEnum.Error,
                    "Failed to get user: " + e.VistAUserName,
                    new ArgumentException("User Initials are required", "Name"));
            }

            if (string.IsNullOrEmpty(e.UserNTLoginID))
            {
                throw new BusinessException(BusinessExceptionEnum.Error,
                    "Failed to get user: " + e.VistAUserName,
                    new ArgumentException("User NT login ID is required", "UserNTLoginID"));
            }

            // The VistAUserName and Initials assignments below go through their setters and repeat
            // those checks, so initials must also be 2 to 5 characters long; fields assigned
            // before a failing setter keep their new values.
            this.Id = e.Id;
            this.Version = e.Version;
            this.VistAUserName = e.VistAUserName;
            this.Name = e.Name;
            this.UserNTLoginID = e.UserNTLoginID;
            this.Duz = e.Duz;
            this.Email = e.Email;
            this.Initials = e.Initials;
            this.DivisionRoles = e.DivisionRoles;
        }


        public string VistAUserName
        {
            get
            {
                return _vistAUserName;
            }
            protected set
            {
                // Rejects null and empty values; the message names the current, old VistAUserName.
                if (string.IsNullOrEmpty(value))
                {
                    throw new BusinessException(BusinessExceptionEnum.Error,
                        string.Format("Error processing user {0}", VistAUserName),
                        new ArgumentException("VistA user name is required", "VistAUserName"));
                }
                _vistAUserName = value;
            }
        }

        public string Name { get; protected set; }

        public string UserNTLoginID { get; protected set; }

        public string Duz { get; protected set; }

        public string Initials
        {
            get { return _initials; }
            protected set
            {
                if (string.IsNullOrEmpty(value))
                {
                    throw new BusinessException(BusinessExceptionEnum.Error,
                        string.Format("Error processing user {0}", VistAUserName),
                        new ArgumentException("User initials are required", "Initials"));
                }
                // Checks length only, not characters: "AB" and "ABCDE" pass, while "A" and
                // "ABCDEF" throw.
                if (value.Length < 2 || value.Length > 5)
                {
                    throw new BusinessException(BusinessExceptionEnum.Error,
                        string.Format("Error processing user {0}", VistAUserName),
                        new ArgumentException("The users's initials must be in the valid range between 2 and 5 alphanumeric characters.", "Initials"));
                }
                _initials = value;
            }
        }

        public string Email
        {
            get { return _email; }
            // Empty strings are stored as null, so an empty address and no address read the same.
            protected set { _email = string.IsNullOrEmpty(value) ? null : value; }
        }

        public IList<UserDivisionRole> DivisionRoles { get; protected set; }

        /// <summary>
        /// Email and name are compared ignoring case, so a difference in casing alone raises no
        /// event. The email step runs first, so its event has already been raised when the name
        /// step later warns or throws.
        /// </summary>
        public void SyncWithAdRecord(string adUserEmail, string adUserName, byte[] version)
        {
            if (!string.Equals(Email, adUserEmail, StringComparison.OrdinalIgnoreCase))
            {
                Email = adUserEmail;
                ApplyChange(new UsersEmailChangedEvent(Id, adUserEmail, version));
            }

            if (!string.Equals(Name, adUserName, StringComparison.OrdinalIgnoreCase))
            {
                // An empty AD name only adds a warning and returns, keeping the current Name; this
                // path needs _requestContext to be set.
                if (string.IsNullOrEmpty(adUserName))
                {
                    _requestContext.Notifier.AddWarning(BusinessWarningEnum.UpdatedName,
                        string.Format("Error processing user {0}.\r\n", Name) +
                        "The VBECS user name cannot be updated to match Active Directory data. The user name can't be empty.");
                    return;
                }
                // Names of up to 50 characters are accepted, and 51 characters throws.
                if (adUserName.Length > 50)
                {
                    throw new BusinessException(BusinessExceptionEnum.Error,
                        string.Format("Error processing user {0}.\r\n", Name) +
                        string.Format("The VBECS user name cannot be updated to match Active Directory data [{0}]. The users's name must be in less than 50 characters.", adUserName),
                        new ArgumentException("adUserName"));
                }
                Name = adUserName;
                ApplyChange(new UsersNameChangedEvent(Id, adUserName, version));
            }
        }

        public void AssignNewUserInitials(string newUserInitials, byte[] version)
        {
            // A case-insensitive match returns early. Otherwise the Initials setter validates the
            // 2-to-5 length before the event, so invalid initials raise nothing.
            if (string.Equals(Initials, newUserInitials, StringComparison.InvariantCultureIgnoreCase))
            {
                return;
            }
            Initials = newUserInitials;
            ApplyChange(new UsersInitialsChangedEvent(Id, newUserInitials, version));
        }

        public void RemoveAccessFromUndefinedDivision(Guid divisionId, byte[] version)
        {
            // SingleOrDefault throws if the list holds two roles for the same division. When there
            // is no match, nothing is removed and no event is raised.
            var divisionRole = DivisionRoles.SingleOrDefault(x => x.DivisionId == divisionId);
            if (null != divisionRole)
            {
                DivisionRoles.Remove(divisionRole);
                // The third argument is true here, as in SyncWithVistAData and UndefineInvalid,
                // and false in ChangeDivisionalAccess and Undefine.
                ApplyChange(new UsersAccessToDivisionRemovedEvent(Id, divisionId, true, divisionRole.RoleId, version,
                                                                  DateTimeOffset.UtcNow));
            }
        }

        /// <summary>
        /// Entries are applied one at a time, so if a later entry throws, earlier ones have already
        /// changed DivisionRoles and raised events. An entry whose RoleId equals the stored role
        /// does nothing, whatever its OriginalRoleId.
        /// </summary>
        public void ChangeDivisionalAccess(IList<UserDivisionRoleChange> changedDivisionRoles, byte[] version)
        {
            foreach (var entry in changedDivisionRoles)
            {
                var role = DivisionRoles.SingleOrDefault(x => x.DivisionId == entry.DivisionId);
                if (role == null)
                {
                    // With no stored role, a request for Undefined leaves nothing to remove. Any
                    // other role grants new access using the entry's DivisionCode.
                    if (entry.RoleId != UserRoleTypeEnum.Undefined)
                    {
                        DivisionRoles.Add(new UserDivisionRole(entry.RoleId, entry.DivisionId, entry.DivisionCode));
                        ApplyChange(new UsersAccessToDivisionGrantedEvent(Id, entry.DivisionId, entry.RoleId, version,
                                                                          DateTimeOffset.UtcNow));
                    }
                }
                else if (role.RoleId != entry.RoleId)
                {
                    // OriginalRoleId is the role the caller last saw; a different stored role
                    // means it changed since then. For example, with stored A, an entry from A to
                    // B passes, while with stored C the same entry throws.
                    if (role.RoleId != entry.OriginalRoleId)
                    {
                        throw new BusinessException(BusinessExceptionEnum.Error, "Some user's divisional roles where changed in VBECS. Refresh screen and try again.");
                    }

                    if (entry.RoleId == UserRoleTypeEnum.Undefined)
                    {
                        DivisionRoles.Remove(role);
                        ApplyChange(new UsersAccessToDivisionRemovedEvent(Id, entry.DivisionId, false, role.RoleId,
                                                                          version, DateTimeOffset.UtcNow));
                    }
                    else
                    {
                        // UserDivisionRole has protected setters, so a new instance replaces the
                        // old one in the same slot. It keeps the stored DivisionCode rather than
                        // the entry's.
                        int index = DivisionRoles.IndexOf(role);
                        var changedUserRole = new UserDivisionRole(entry.RoleId, entry.DivisionId, role.DivisionCode);
                        var previousUserRole = role;
                        DivisionRoles[index] = changedUserRole;
                        ApplyChange(new UsersDivisionRoleChangedEvent(Id, entry.DivisionId, previousUserRole.RoleId,
                                                                      entry.RoleId, version, DateTimeOffset.UtcNow));
                    }
                }
            }
        }

        public void SyncVistAUserName(string newVistAUserName, byte[] version)
        {
            // The comparison ignores case, so a change in casing alone is ignored; the setter
            // rejects an empty new name before any event.
            if (!string.Equals(VistAUserName, newVistAUserName, StringComparison.InvariantCultureIgnoreCase))
            {
                VistAUserName = newVistAUserName;
                ApplyChange(new VistAUserNameChanged(Id, VistAUserName, version));
            }
        }

        public void SyncWithVistAData(string vistAUserDuz, string newVistAUserName,
                                      IDictionary<string, Guid?> divisionsCodes, byte[] version)
        {
            // The DUZ must match before anything changes, so a mismatch throws and leaves the user
            // untouched.
            if (!string.Equals(Duz, vistAUserDuz, StringComparison.InvariantCultureIgnoreCase))
            {
                throw new BusinessException(BusinessExceptionEnum.Error,
                                            string.Format("Cannot synchronize VBECS user (DUZ: {0}) with VistA user (DUZ: {1}). DUZs don't match.", Duz, vistAUserDuz));
            }

            if (!string.Equals(VistAUserName, newVistAUserName, StringComparison.InvariantCultureIgnoreCase))
            {
                VistAUserName = newVistAUserName;
                ApplyChange(new VistAUserNameChanged(Id, VistAUserName, version));
            }

            // A separate copy of the roles: each VistA code found in it is struck off, and
            // whatever remains is access VistA no longer lists. For example, with roles A, B, C
            // and VistA data {"A ": id, "B": null}, A is kept, B is removed in the loop, and C is
            // removed as missing; only C is named in the warning.
            var missingDivisions = DivisionRoles.ToList();
            foreach (var divisionsCode in divisionsCodes)
            {
                // Keys are trimmed before matching, but stored codes are not. SingleOrDefault
                // throws if two remaining roles share a code.
                var existingDivisionRole =
                    missingDivisions.SingleOrDefault(
                        x => x.DivisionCode == divisionsCode.Key.Trim());
                if (existingDivisionRole != null)
                {
                    missingDivisions.RemoveAll(x => x.DivisionCode == existingDivisionRole.DivisionCode);
                    // Only whether a value is present matters. A listed code with no value loses
                    // access here, but it was already struck off the missing list, so it does not
                    // appear in the warning.
                    if (!divisionsCode.Value.HasValue)
                    {
                        DivisionRoles.Remove(existingDivisionRole);
                        ApplyChange(new UsersAccessToDivisionRemovedEvent(Id, existingDivisionRole.DivisionId, true,
                                                                          existingDivisionRole.RoleId, version,
                                                                          DateTimeOffset.UtcNow));
                    }
                }
            }

            //remove divisions missing in VistA
            missingDivisions.ForEach(d =>
                {
                    // Removing from DivisionRoles while iterating missingDivisions works because
                    // they are separate lists.
                    DivisionRoles.Remove(d);
                    ApplyChange(new UsersAccessToDivisionRemovedEvent(Id, d.DivisionId, true,
                                                                      d.RoleId, version,
                                                                      DateTimeOffset.UtcNow));
                });
            // Aggregate without a seed throws on an empty sequence, so the warning is built only
            // when something was removed; the codes are joined as "C, D".
            if (missingDivisions.Count > 0)
            {
                var divCodes = missingDivisions
                    .Select(x => x.DivisionCode)
                    .Aggregate((current, next) => current + ", " + next);
                _requestContext.Notifier.AddWarning(BusinessWarningEnum.UpdatedDivisions,
                                    string.Format("The following divisional access was removed for {0} (DUZ: {1}) per changes in VistA: {2}",Name,Duz,divCodes));
            }
        }

        public void MapToWindowsUser(string logonId, string vbecsUserName, string userEmail, byte[] version)
        {
            // Static Equals is exact and case-sensitive, and two nulls count as equal. A matching
            // login returns before anything changes.
            if (Equals(UserNTLoginID, logonId))
            {
                return;
            }

            // Assigned before the name checks, so it is already updated if they throw.
            Email = userEmail;

            if (string.IsNullOrEmpty(vbecsUserName))
            {
                throw new BusinessException(BusinessExceptionEnum.Error,
                    string.Format("Error processing user {0}.\r\n", Name) +
                    "The VBECS user name cannot be updated to match Active Directory data. The user name can't be empty.");
            }
            // Uses the same 50-character limit as SyncWithAdRecord, but here an empty name throws
            // instead of adding a warning.
            if (vbecsUserName.Length > 50)
            {
                throw new BusinessException(BusinessExceptionEnum.Error,
                        string.Format("Error processing user {0}.\r\n", Name) +
                        string.Format("The VBECS user name cannot be updated to match Active Directory data [{0}]. The users's name must be in less than 50 characters.", vbecsUserName),
                        new ArgumentException("vbecsUserName"));
            }
            Name = vbecsUserName;
            UserNTLoginID = logonId;
            ApplyChange(new UserMapedToWindowsUser(Id, logonId, vbecsUserName, userEmail, DateTimeOffset.UtcNow, version));
        }

        /// <summary>
        /// Clears Name, login and DUZ without setter checks, while VistAUserName, Initials and
        /// Email remain. One removal event per role is raised first; the list is then replaced
        /// rather than emptied while it is being enumerated.
        /// </summary>
        public void Undefine(byte[] version)
        {
            Name = null;
            UserNTLoginID = null;
            Duz = null;
            DivisionRoles.ForEach(
                role => ApplyChange(new UsersAccessToDivisionRemovedEvent(Id, role.DivisionId, false, role.RoleId,
                                                                          version, DateTimeOffset.UtcNow)));
            DivisionRoles = new List<UserDivisionRole>();
            ApplyChange(new UsersUndefinedEvent(Id, DateTimeOffset.UtcNow, version));
        }

        /// <summary>
        /// Same as Undefine, except that each removal event carries true as its third argument.
        /// </summary>
        public void UndefineInvalid(byte[] version)
        {
            Name = null;
            UserNTLoginID = null;
            Duz = null;
            DivisionRoles.ForEach(
                role => ApplyChange(new UsersAccessToDivisionRemovedEvent(Id, role.DivisionId, true, role.RoleId,
                                                                          version, DateTimeOffset.UtcNow)));
            DivisionRoles = new List<UserDivisionRole>();
            ApplyChange(new UsersUndefinedEvent(Id, DateTimeOffset.UtcNow, version));
        }
    }
}
