using VBECS.Domain.Entities;

namespace VBECS.Domain.ReadModels.Interfacing
{
    /// <summary>
    /// The attributes of an interface with a system outside VBECS
    /// </summary>
    public interface IExternalInterfaceAttributes
    {
        VbecsEndPoint EndPoint { get; }
    }

    /// <summary>
    /// A service that sends alert e-mails
    /// </summary>
    public interface IAlertable
    {
        string AlertsEmail { get; }
    }

    /// <summary>
    /// A service's acknowledgment timeout and retransmit attempts
    /// </summary>
    public interface IDataTransmissionControl
    {
        /// <summary>
        /// Together with RetransmitAttempts, this is the source of
        /// ServiceAdminDto.DataTransmissionControls in the Hl7Service map.
        /// </summary>
        int AckTimeout { get; }

        int RetransmitAttempts { get; }
    }
}
