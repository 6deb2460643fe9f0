/*
 * Command carrying the port number a service should use; any int is accepted, with no check
 * against the 0 to 65535 port range.
 */
using System;
using System.Runtime.Serialization;
using VBECS.Common2.Message;

namespace VBECS.Common2.Dto.Interfacing
{
    [DataContract]
    public class ChangeServicePortNumberCommand : Command
    {
        public ChangeServicePortNumberCommand(Guid id, byte[] expectedVersion, int newPortNumber) : base(id, expectedVersion)
        {
            NewPortNumber = newPortNumber;
        }

        [DataMember]
        public int NewPortNumber { get; }
    }
}
