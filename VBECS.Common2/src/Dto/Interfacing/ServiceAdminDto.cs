using System;
using VBECS.Common2.Message;

namespace VBECS.Common2.Dto.Interfacing
{
    // Filled by AutoMapper from the Service read models (hence the private setters)
    public class ServiceAdminDto : DtoBase
    {
        /// <summary>
        /// Use this as Command.Id in the change commands for this service.
        /// </summary>
        public Guid Id { get; private set; }
        public string Name { get; private set; }
        public string DisplayName { get; private set; }
        public string WindowsServiceName { get; private set; }
        public InterfacingTypeEnum Type { get; private set; }
        public int PortNumber { get; private set; }
        /// <summary>
        /// Send this back as expectedVersion when changing this service's port, DTC or alerts
        /// email.
        /// </summary>
        public byte[] Version { get; private set; }
        // HL7 service only
        public DataTransmissionControls DataTransmissionControls { get; private set; }
        // HL7 service only
        public string AlertsEmail { get; private set; }
    }
}
