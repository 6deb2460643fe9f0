/*
 * Reads the time zone list from spGetTimeZoneList into entities and projects them to TimeZoneDto
 * objects, keeping the single-character id, long name and standard-time text. AddTimeZones writes
 * the given DTOs back one spInsertTimeZone call at a time.
 */
using renrelio.vbecs.Common;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using VBECS.Domain.RepositoryContracts;

namespace VBECS.LegacyRepository.Repository
{
    internal class TimeZonesRepository : ITimeZonesRepository
    {
        /// <summary>
        /// Each row becomes one TimeZone entity. TimeZoneId is read as a single char, and the text
        /// columns go through StDbNullConvert.
        /// </summary>
        private IEnumerable<VBECS.RepositoryDomain.Entities.TimeZone> get_items()
        {
            var list = new List<VBECS.RepositoryDomain.Entities.TimeZone>();
            DataTable dt = StoredProcedure.GetDataTable("dbo.spGetTimeZoneList", new System.Data.SqlClient.SqlParameter[] { });
            foreach (DataRow row in dt.Rows)
            {
                list.Add(new VBECS.RepositoryDomain.Entities.TimeZone()
                {
                    Id = StDbNullConvert.ToChar(row["TimeZoneId"]),
                    LongName = StDbNullConvert.ToString(row["TimeZoneName"]),
                    StandardTimeText = StDbNullConvert.ToString(row["StandardTimeText"])
                });
            }
            return list;
        }

        public IEnumerable<VBECS.Common2.Dto.Divisions.TimeZoneDto> GetTimeZones()
        {
            // ToList runs the stored procedure and the projection once per call, so callers get a
            // fixed list.
            return get_items().Select((item) =>
            {
                return new Common2.Dto.Divisions.TimeZoneDto(item.Id,
                                                        item.LongName,
                                                        item.StandardTimeText);
            }).ToList();
        }

        public void AddTimeZones(IEnumerable<VBECS.Common2.Dto.Divisions.TimeZoneDto> timeZones)
        {
            foreach (var timeZone in timeZones)
            {
                // Inserts each time zone in its own call, in enumeration order, passing the id as
                // a Char parameter. The boolean return value is not used.
                new StoredProcedure().GetBoolReturnValue("dbo.spInsertTimeZone", new[]
                {
                    StoredProcedure.MakeParameter("@timezoneid", timeZone.Id, SqlDbType.Char),
                    StoredProcedure.MakeParameter("@timezonename", timeZone.LongName, SqlDbType.VarChar),
                    StoredProcedure.MakeParameter("@standardtimetext", timeZone.StandardTimeText, SqlDbType.VarChar)
                });
            }
        }
    }
}
