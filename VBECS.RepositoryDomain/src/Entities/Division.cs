/*
 * Holds a division's Guid id, code and name, plus a mapping Guid that may be null.
 */
using System;

namespace VBECS.RepositoryDomain.Entities
{
    public class Division
    {
        public Guid Id { get; set; }

        public string DivisionCode { get; set; }

        public string DivisionName { get; set; }

        public Nullable<Guid> MappedTo { get; set; }
    }
}
