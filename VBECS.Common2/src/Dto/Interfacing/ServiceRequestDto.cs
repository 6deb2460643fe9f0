/*
 * Carries a lookup request for services. Each constructor fills one of Id, Name or Type and leaves
 * the other two null; passing a null name leaves all three null.
 */
using System;
using VBECS.Common2.Message;

namespace VBECS.Common2.Dto.Interfacing
{
    // Selects by one criterion: Id, else Name, else Type
    public class ServiceRequestDto : DtoBase
    {
        public ServiceRequestDto(Guid id)
        {
            Id = id;
        }

        public ServiceRequestDto(string name)
        {
            Name = name;
        }

        public ServiceRequestDto(InterfacingTypeEnum type)
        {
            Type = type;
        }

        public Guid? Id { get; }
        public string Name { get; }
        public InterfacingTypeEnum? Type { get; }
    }
}
