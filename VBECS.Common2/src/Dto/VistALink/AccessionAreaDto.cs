/*
 * Pairs an integer accession area id with its name, both fixed after construction.
 */
using VBECS.Common2.Message;

namespace VBECS.Common2.Dto.VistALink
{
    public class AccessionAreaDto : DtoBase
    {
        public AccessionAreaDto(int id, string name)
        {
            Id = id;
            Name = name;
        }

        public int Id { get; }
        public string Name { get; }
    }
}
