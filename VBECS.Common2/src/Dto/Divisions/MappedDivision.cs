/*
 * A division mapped onto another: its own id, code and name, plus the non-nullable id of the
 * division it maps to, as listed in AssignOrdersMappingCommand.
 */
using System;

namespace VBECS.Common2.Dto.Divisions
{
    public class MappedDivision
    {
        public MappedDivision(Guid id, String divisionCode, String divisionName, Guid mappedTo)
        {
            Id = id;
            DivisionCode = divisionCode;
            DivisionName = divisionName;
            MappedTo = mappedTo;
        }

        public Guid Id { get; protected set; }
        public String DivisionCode { get; protected set; }
        public String DivisionName { get; protected set; }
        public Guid MappedTo { get; protected set; }
    }
}
