/*
 * Command carrying a service's new acknowledgement timeout and retransmit attempts as two
 * integers; neither is range checked, and both go with the id to Command.
 */
using System;
using System.Runtime.Serialization;
using VBECS.Common2.Message;

namespace VBECS.Common2.Dto.Interfacing
{
    [DataContract]
    public class ChangeServiceDTCCommand : Command
    {
        /// <summary>
        /// Timeout comes first, then attempts; swapping two ints still compiles.
        /// </summary>
        public ChangeServiceDTCCommand(Guid id, byte[] expectedVersion, int newAckTimeout, int newRetransmitAttempts) : base(id, expectedVersion)
        {
            NewAckTimeout = newAckTimeout;
            NewRetransmitAttempts = newRetransmitAttempts;
        }

        [DataMember]
        public int NewAckTimeout { get; }

        [DataMember]
        public int NewRetransmitAttempts { get; }
    }
}
