/*
 * Holds a division's identity, code, name, flags and version. The constructor sets every value,
 * and the setters are protected, so only derived types such as VbecsDivision can change them
 * afterwards.
 */
using System;

namespace VBECS.Domain.Entities.Divisions
{
    public class Division : IEntity<Guid>
    {
        public Division(Guid id, string divisionCode, string divisionName, bool isActive, bool isAssociated, byte[] version)
        {
            Id = id;
            DivisionCode = divisionCode;
            DivisionName = divisionName;
            IsActive = isActive;
            IsAssociated = isAssociated;
            Version = version;
        }

        public Guid Id { get; protected set; }

        public string DivisionCode { get; protected set; }
        public string DivisionName { get; protected set; }
        public bool IsActive { get; protected set; }
        public bool IsAssociated { get; protected set; }
        /// <summary>
        /// Version has no setter at all, so even subclasses can only fix it through the
        /// constructor.
        /// </summary>
        public byte[] Version { get; }
    }
}
