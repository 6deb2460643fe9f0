/*
 * Time zone option identified by a single character, with its long name and standard-time label.
 * DefineDivisionCommand and AssignTimeSettingsCommand carry the same character id.
 */
using System;
using VBECS.Common2.Message;

namespace VBECS.Common2.Dto.Divisions
{
    public class TimeZoneDto : DtoBase
    {
        public TimeZoneDto(Char id, String longName, String standardTimeText)
        {
            Id = id;
            LongName = longName;
            StandardTimeText = standardTimeText;
        }

        public Char Id { get; protected set; }
        public String LongName { get; protected set; }
        public String StandardTimeText { get; protected set; }
    }
}
