using System;
using VBECS.Common2.Message;

namespace VBECS.Common2.Dto.Interfacing
{
    // Filled by AutoMapper from the InterfaceAdmin read model (hence the private setters)
    public class InterfaceAdminDto : DtoBase
    {
        /// <summary>
        /// This is the id a change command targets through Command.Id.
        /// </summary>
        public Guid Id { get; private set; }
        public string Name { get; private set; }
        public string DisplayName { get; private set; }
        public string Description { get; private set; }
        public bool IsActive { get; private set; }
        public bool IsRequired { get; private set; }
        public InterfacingTypeEnum Type { get; private set; }
        /// <summary>
        /// Send this back unchanged as expectedVersion in a change command, so that a concurrent
        /// edit can be detected.
        /// </summary>
        public byte[] Version { get; private set; }
        // Set for an HL7 interface
        public ExternalHl7Attributes ExternalHl7Attributes { get; private set; }
        // Set for the VistALink interface
        public ExternalVistALinkAttributes ExternalVistALinkAttributes { get; private set; }
    }
}
