/*
 * A VistA division as a code and a name; neither value is checked.
 */
using VBECS.Common2.Message;

namespace VBECS.Common2.Dto.VistALink
{
    public class VistaDivisionDto : DtoBase
    {
        public VistaDivisionDto(string id, string name)
        {
            Id = id;
            Name = name;
        }

        // The VistA division code
        public string Id { get; }
        public string Name { get; }
    }
}
