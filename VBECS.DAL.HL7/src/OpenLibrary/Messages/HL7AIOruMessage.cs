using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using renrelio.vbecs.DAL.HL7.Parsers;

namespace renrelio.vbecs.DAL.HL7.OpenLibrary.Messages
{
	/// <summary>
	/// The results of an instrument (ORU^R01 from the instrument manager):
	/// MSH-6 the division; OBR-3 the specimen UID or unit id, OBR-20 the unit id of a crossmatch, OBR-4 the test panel,
	/// OBR-18 the instrument; the NTE after the OBR the comment; in each OBX, OBX-3 the test, OBX-5 the result,
	/// OBX-11 the result status, OBX-14 the test time and OBX-16 the tech id
	/// </summary>
	public class HL7AIOruMessage
	{
		public HL7AIOruMessage(string message)
		{
			var delimiters = HL7Utility.ParseGetMessageDelimiters(message);
			Func<string, int, string> value = (segment, field) => new Segment(segment, delimiters).Value(field) ?? string.Empty;

			var msh = HL7Utility.ParseGetRequiredMessageSegment(message, SegmentTypeNames.MSH);
			Msh = new MshSegment { ReceivingFacility = value(msh, 5) };
			var obr = HL7Utility.ParseGetRequiredMessageSegment(message, SegmentTypeNames.OBR);
			var nte = HL7Utility.ParseGetOptionalMessageSegment(message, SegmentTypeNames.NTE);
			Obr = new ObrSegment
			{
				SpecimenUid = value(obr, 3),
				UnitId = value(obr, 20) == string.Empty ? value(obr, 3) : value(obr, 20),
				TestName = value(obr, 4),
				InstrumentName = value(obr, 18),
				TestComment = nte == null ? string.Empty : value(nte, 3)
			};
			ObxSegments = HL7Utility.ParseGetMessageSegments(message, SegmentTypeNames.OBX).Select(obx => new ObxSegment
			{
				TestTypeId = value(obx, 3),
				TestResultId = value(obx, 5),
				SpecimenActionCode = value(obx, 11).FirstOrDefault(),
				TestDateTime = DateTime.ParseExact(value(obx, 14).PadRight(14, '0').Substring(0, 14), "yyyyMMddHHmmss", CultureInfo.InvariantCulture),
				TestTechId = value(obx, 16)
			}).ToList();
		}

		public MshSegment Msh { get; }

		public ObrSegment Obr { get; }

		public IEnumerable<ObxSegment> ObxSegments { get; }

		public class MshSegment
		{
			public string ReceivingFacility { get; set; }
		}

		public class ObrSegment
		{
			public string UnitId { get; set; }
			public string SpecimenUid { get; set; }
			public string TestName { get; set; }
			public string TestComment { get; set; }
			public string InstrumentName { get; set; }
		}

		public class ObxSegment
		{
			public string TestTypeId { get; set; }
			public string TestTechId { get; set; }
			public DateTime TestDateTime { get; set; }
			public string TestResultId { get; set; }
			public char SpecimenActionCode { get; set; }
		}
	}
}
