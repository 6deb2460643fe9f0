/*
 * Command with no fields of its own; the id and expected version from Command alone say what it
 * acts on.
 */
using System;
using System.Runtime.Serialization;
using VBECS.Common2.Message;

namespace VBECS.Common2.Dto.User
{
    [DataContract]
    public class UndefineInvalidUserCommand : Command
    {
        public UndefineInvalidUserCommand(Guid id, byte[] expectedVersion) : base(id, expectedVersion)
        {
        }
    }
}
