/*
 * Command that sets a new report printer name for the division identified by id, passing the
 * expected version to the base Command.
 */
using System;
using System.Runtime.Serialization;
using VBECS.Common2.Message;

namespace VBECS.Common2.Dto.Divisions
{
    [DataContract]
    public class AssignReportPrinterCommand : Command
    {
        public String NewReportPrinter { get; }

        public AssignReportPrinterCommand(Guid id, String newReportPrinter, byte[] expectedVersion)
            : base(id, expectedVersion)
        {
            NewReportPrinter = newReportPrinter;
        }

    }
}
