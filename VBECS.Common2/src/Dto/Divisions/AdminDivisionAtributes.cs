/*
 * Holds a division's administrative attributes: its id, the optional id of the division it is
 * mapped to, the VBECS field set and an optional row version.
 */
using System;

namespace VBECS.Common2.Dto.Divisions
{
    public class AdminDivisionAtributes
    {
        /// <summary>
        /// Version defaults to null when it is omitted.
        /// </summary>
        public AdminDivisionAtributes(Guid id, Guid? mappedTo, VbecsDivisionFields vbecsDivisionFields, Byte[] version = null)
        {
            Id = id;
            MappedTo = mappedTo;
            VbecsDivisionFields = vbecsDivisionFields;
            Version = version;
        }

        public Guid Id { get; protected set; }
        public Guid? MappedTo { get; protected set; }
        public Byte[] Version { get; protected set; }
        public VbecsDivisionFields VbecsDivisionFields { get; protected set; }
    }
}
