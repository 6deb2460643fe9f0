/*
 * Carries a lookup request for interfacing records. Each constructor sets just one of the three
 * nullable properties and leaves the other two null, so a receiver can tell which criterion was
 * given.
 */
using System;
using VBECS.Common2.Message;

namespace VBECS.Common2.Dto.Interfacing
{
    // Selects by one criterion: Id, else Name, else Type
    public class InterfaceRequestDto : DtoBase
    {
        public InterfaceRequestDto(Guid id)
        {
            Id = id;
        }

        public InterfaceRequestDto(string name)
        {
            Name = name;
        }

        public InterfaceRequestDto(InterfacingTypeEnum type)
        {
            Type = type;
        }

        /// <summary>
        /// Getter-only properties are set only by the constructors, so a request cannot change
        /// after it is made.
        /// </summary>
        public Guid? Id { get; }
        public string Name { get; }
        public InterfacingTypeEnum? Type { get; }
    }
}
