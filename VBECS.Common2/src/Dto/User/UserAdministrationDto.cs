/*
 * User administration DTOs: a role entry, a user's role per division, an editable user record, an
 * administration view and an authentication request. UserEditDto holds a list of UserDivisionRole
 * entries, and every role id is a UserRoleTypeEnum value.
 */
using System;
using VBECS.Common2.Message;

namespace VBECS.Common2.Dto.User
{
    /// <summary>
    /// Names and identifies an inactive record. Its properties are set only by its constructor.
    /// </summary>
    public class InactiveRecord
    {
        public InactiveRecord(String name, Guid id)
        {
            Name = name;
            Id = id;
        }

        public String Name { get; private set; }
        public Guid Id { get; private set; }
    }

    /// <summary>
    /// A selectable role with its enum id, display name and sort position.
    /// </summary>
    public class UserRoleDto : DtoBase
    {
        public UserRoleDto(UserRoleTypeEnum id, String name, Int32 sortOrder)
        {
            Id = id;
            Name = name;
            SortOrder = sortOrder;
        }

        public UserRoleTypeEnum Id { get; protected set; }
        public String Name { get; protected set; }
        public Int32 SortOrder { get; protected set; }
    }

    /// <summary>
    /// One role held by a user. DivisionId is nullable, so an entry may carry a role with no
    /// division id.
    /// </summary>
    public class UserDivisionRole
    {
        public UserDivisionRole(UserRoleTypeEnum roleId, Guid? divisionId, String divisionCode, String divisionName)
        {
            RoleId = roleId;
            DivisionId = divisionId;
            DivisionCode = divisionCode;
            DivisionName = divisionName;
        }

        public UserRoleTypeEnum RoleId { get; protected set; }
        public Guid? DivisionId { get; protected set; }
        public String DivisionCode { get; protected set; }
        public String DivisionName { get; protected set; }
    }

    /// <summary>
    /// Snapshot of a user for editing, with the raw row version bytes stored as given.
    /// </summary>
    public class UserEditDto : DtoBase
    {
        /// <summary>
        /// Positional arguments with several adjacent strings: vistAUserName, duz and initials come
        /// before id, and userNtLoginId and name follow it. Misordered strings still compile.
        /// </summary>
        public UserEditDto(String vistAUserName, String duz, String initials, Guid id, String userNtLoginId, String name, Boolean isActive, String email, System.Collections.Generic.IList<UserDivisionRole> divisionRoles, Byte[] rowVersion)
        {
            VistAUserName = vistAUserName;
            Duz = duz;
            Initials = initials;
            Id = id;
            UserNTLoginID = userNtLoginId;
            Name = name;
            IsActive = isActive;
            Email = email;
            // A null role list becomes an empty List, so DivisionRoles is never null.
            DivisionRoles = divisionRoles ?? new System.Collections.Generic.List<UserDivisionRole>();
            RowVersion = rowVersion;
        }

        public System.Collections.Generic.IList<UserDivisionRole> DivisionRoles { get; private set; }
        public String Duz { get; private set; }
        public String VistAUserName { get; private set; }
        public String Initials { get; private set; }
        public Guid Id { get; private set; }
        public String UserNTLoginID { get; private set; }
        public String Name { get; private set; }
        public Boolean IsActive { get; private set; }
        public String Email { get; private set; }
        public Byte[] RowVersion { get; private set; }
    }

    /// <summary>
    /// Administration view of a user: VistA name and DUZ plus attributes. InactiveRecord defaults
    /// to null when it is omitted.
    /// </summary>
    public class UserAdministrationDto : DtoBase
    {
        public UserAdministrationDto(String vistaUserName, String duz, AdminUserAttributes adminUserAttributes, InactiveRecord inactiveRecord = null)
        {
            VistAUserName = vistaUserName;
            Duz = duz;
            UserAttributes = adminUserAttributes;
            InactiveRecord = inactiveRecord;
        }

        public String Duz { get; private set; }
        public String VistAUserName { get; private set; }
        public AdminUserAttributes UserAttributes { get; private set; }
        public InactiveRecord InactiveRecord { get; private set; }
    }

    /// <summary>
    /// Authentication request for a logon name, flagged with IsAdmin.
    /// </summary>
    public class UserAuthenticationRequestDto : DtoBase
    {
        public UserAuthenticationRequestDto(Boolean isAdmin, String logonName)
        {
            IsAdmin = isAdmin;
            LogonName = logonName;
        }

        public Boolean IsAdmin { get; private set; }
        public String LogonName { get; private set; }
    }
}
