/*
 * Holds one user's Guid id, login id, Duz, name, initials and a second user name, plus an active
 * flag, email and row-version bytes.
 */
using System;

namespace VBECS.RepositoryDomain.Entities
{
    public class VbecsUser
    {
        public Guid Id { get; set; }

        public string UserNTLoginID { get; set; }

        public string Duz { get; set; }

        public string Name { get; set; }

        public string Initials { get; set; }

        public string VistAUserName { get; set; }

        public bool IsActive { get; set; }

        public string Email { get; set; }

        public byte[] RowVersion { get; set; }
    }
}
