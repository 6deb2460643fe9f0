/*
 * Same shape as UndefineDivisionCommand, but a separate type for undefining a division treated as
 * invalid.
 */
using System;
using System.Runtime.Serialization;
using VBECS.Common2.Message;

namespace VBECS.Common2.Dto.Divisions
{
    [DataContract]
    public class UndefineInvalidDivisionCommand : Command
    {
        public UndefineInvalidDivisionCommand(Guid id, byte[] expectedVersion)
            : base(id, expectedVersion)
        {
        }
    }
}
