/*
 * Holds the attributes of one VBECS user as the administration side sees them. The constructor
 * copies each of its eight arguments unchanged into a property whose setter is private, so only
 * code inside this class could change a value afterwards.
 */
using System;

namespace VBECS.Common2.Dto.User
{
    public class AdminUserAttributes
    {
        public AdminUserAttributes(Guid id, String userNtLoginId, String name, String initials, Boolean isActive, String email, String vistAUserName, Byte[] rowVersion)
        {
            Id = id;
            UserNTLoginID = userNtLoginId;
            Name = name;
            Initials = initials;
            IsActive = isActive;
            Email = email;
            VistAUserName = vistAUserName;
            RowVersion = rowVersion;
        }

        public Guid Id { get; private set; }
        public String UserNTLoginID { get; private set; }
        public String Name { get; private set; }
        public String Initials { get; private set; }
        public Boolean IsActive { get; private set; }
        public String Email { get; private set; }
        public String VistAUserName { get; private set; }
        /// <summary>
        /// Stores the caller's array reference as it is, so later changes to that array show
        /// through this property.
        /// </summary>
        public Byte[] RowVersion { get; private set; }
    }
}
