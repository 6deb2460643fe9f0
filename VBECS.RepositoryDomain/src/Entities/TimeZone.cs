/*
 * Describes a time zone keyed by a single character, with two display texts.
 */
namespace VBECS.RepositoryDomain.Entities
{
    public class TimeZone

    {
        public char Id { get; set; }

        public string LongName { get; set; }

        public string StandardTimeText { get; set; }
    }
}
