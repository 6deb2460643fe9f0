/*
 * Read model of an interface as shown to administrators, with a type derived from which kind of
 * external attributes object it carries.
 */
using System;
using VBECS.Common2.Dto.Interfacing;
using VBECS.Domain.Entities;

namespace VBECS.Domain.ReadModels.Interfacing
{
    public class InterfaceAdmin : IEntity<Guid>
    {
        public InterfaceAdmin(
            Guid id,
            string name,
            string displayName,
            string description,
            bool isActive,
            bool isRequired,
            IExternalInterfaceAttributes externalAttributes,
            byte[] version)
        {
            Id = id;
            Name = name;
            DisplayName = displayName;
            Description = description;
            IsActive = isActive;
            IsRequired = isRequired;
            Version = version;
            // The type is inferred from the runtime class of externalAttributes. An
            // ExternalVistALinkAttributes gives ExternalVistALink. Anything else, including
            // ExternalHl7Attributes or null, gives ExternalHl7.
            Type = externalAttributes is ExternalVistALinkAttributes ? InterfacingTypeEnum.ExternalVistALink : InterfacingTypeEnum.ExternalHl7;
            ExternalAttributes = externalAttributes;
        }

        public Guid Id { get; }

        public string DisplayName { get; protected set; }

        public string Description { get; protected set; }

        public string Name { get; protected set; }

        public bool IsActive { get; protected set; }

        public bool IsRequired { get; protected set; }

        public byte[] Version { get; protected set; }

        public InterfacingTypeEnum Type { get; protected set; }

        public IExternalInterfaceAttributes ExternalAttributes { get; protected set; }
    }
}
