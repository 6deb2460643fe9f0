/*
 * Immutable pair of acknowledgement timeout and retransmit attempts, the two values
 * ChangeServiceDTCCommand carries, both set once by the constructor.
 */
namespace VBECS.Common2.Dto.Interfacing
{
    public class DataTransmissionControls
    {
        public DataTransmissionControls(int ackTimeout, int retransmitAttempts)
        {
            AckTimeout = ackTimeout;
            RetransmitAttempts = retransmitAttempts;
        }

        public int AckTimeout { get; }
        public int RetransmitAttempts { get; }
    }
}
