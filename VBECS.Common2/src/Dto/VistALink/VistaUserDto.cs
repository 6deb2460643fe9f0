/*
 * A VistA user: DUZ, name, initials and the codes of the user's divisions.
 */
using System.Collections.Generic;
using VBECS.Common2.Message;

namespace VBECS.Common2.Dto.VistALink
{
    public class VistaUserDto : DtoBase
    {
        public VistaUserDto(string duz, string name, string initials, IList<string> divisionCodes)
        {
            Duz = duz;
            Name = name;
            Initials = initials;
            // A null list becomes an empty list, so DivisionCodes is never null; a non-null list
            // is kept by reference, not copied.
            DivisionCodes = divisionCodes ?? new List<string>();
        }

        public string Duz { get; }
        public string Name { get; }
        public string Initials { get; }
        public IList<string> DivisionCodes { get; }
    }
}
