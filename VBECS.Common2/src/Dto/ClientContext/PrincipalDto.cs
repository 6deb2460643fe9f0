/*
 * Serializable principal with a display name and roles, plus directory details (logon, given and
 * second names, email, description) when it is built through the full constructor.
 */
using VBECS.Common2.ClientContext;
using VBECS.Common2.Message;

namespace VBECS.Common2.Dto.ClientContext
{
    public class PrincipalDto : DtoBase, IPrincipal
    {
        /// <summary>
        /// Copying from an IPrincipal reuses the source's Roles array reference without a null
        /// guard and leaves the directory fields null.
        /// </summary>
        public PrincipalDto(IPrincipal principal)
        {
            DisplayName = principal.DisplayName;
            Roles = principal.Roles;
        }

        public PrincipalDto(string displayName, UserRoles[] roles, string logonName, string secondName,
            string givenName, string email, string description)
        {
            DisplayName = displayName;
            Roles = roles ?? new UserRoles[0];
            LogonName = logonName;
            SecondName = secondName;
            GivenName = givenName;
            Email = email;
            Description = description;
        }

        /// <summary>
        /// Joins the given and second names, then trims the gap left by a missing part. Given "Ann"
        /// and a null second name gives "Ann " and then "Ann". If both are null or empty, the
        /// result is null.
        /// </summary>
        public string Name => (string.IsNullOrEmpty(GivenName) && string.IsNullOrEmpty(SecondName))
            ? null
            : string.Join(" ", GivenName, SecondName).Trim();

        public string LogonName { get; }

        public string SecondName { get; }

        public string GivenName { get; }

        public string Email { get; }

        public string DisplayName { get; }

        public string Description { get; }

        public UserRoles[] Roles { get; }
    }
}
