/*
 * Holds a division code, the string it is mapped to, an active flag and a raw row-version byte
 * array.
 */
using System;

namespace VBECS.RepositoryDomain.Entities
{
    public class MappedDivision
    {
        public Guid Id { get; set; }

        public string DivisionCode { get; set; }

        public string MappedTo { get; set; }

        public bool IsActive { get; set; }

        public byte[] RowVersion { get; set; }
    }
}
