/*
 * Command carrying the active status an interface should take; the id and expected version are
 * passed unchanged to the Command base.
 */
using System;
using System.Runtime.Serialization;
using VBECS.Common2.Message;

namespace VBECS.Common2.Dto.Interfacing
{
    [DataContract]
    public class ChangeInterfaceActiveStatusCommand : Command
    {
        public ChangeInterfaceActiveStatusCommand(Guid id, byte[] expectedVersion, bool newActiveStatus) : base(id, expectedVersion)
        {
            NewActiveStatus = newActiveStatus;
        }

        [DataMember]
        public bool NewActiveStatus { get; }
    }
}
