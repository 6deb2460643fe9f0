/*
 * Command that sets a new lock timeout for the division identified by id, passing the expected
 * version to the base Command.
 */
using System;
using System.Runtime.Serialization;
using VBECS.Common2.Message;

namespace VBECS.Common2.Dto.Divisions
{
    [DataContract]
    public class AssignNewLockTimeoutCommand : Command
    {
        public Int32 NewLockTimeout { get; }

        public AssignNewLockTimeoutCommand(Guid id, Int32 newLockTimeout, byte[] expectedVersion)
            : base(id, expectedVersion)
        {
            NewLockTimeout = newLockTimeout;
        }
    }
}
