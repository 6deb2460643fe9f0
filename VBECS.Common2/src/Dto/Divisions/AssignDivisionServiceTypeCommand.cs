/*
 * Command that switches the division identified by id between full service and not, handing the
 * expected version to the base Command.
 */
using System;
using System.Runtime.Serialization;
using VBECS.Common2.Message;

namespace VBECS.Common2.Dto.Divisions
{
    [DataContract]
    public class AssignDivisionServiceTypeCommand : Command
    {
        public Boolean IsFullService { get; }

        public AssignDivisionServiceTypeCommand(Guid id, Boolean isFullService, byte[] expectedVersion)
            : base(id, expectedVersion)
        {
            IsFullService = isFullService;
        }

    }
}
