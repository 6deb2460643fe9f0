/*
 * Command that removes the definition of the division identified by id; it carries only the id and
 * the expected version.
 */
using System;
using System.Runtime.Serialization;
using VBECS.Common2.Message;

namespace VBECS.Common2.Dto.Divisions
{
    [DataContract]
    public class UndefineDivisionCommand : Command
    {
        public UndefineDivisionCommand(Guid id, byte[] expectedVersion)
            : base(id, expectedVersion)
        {
        }
    }
}
