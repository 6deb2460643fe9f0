using System;
using System.Data;
using System.Linq;
using renrelio.vbecs.Common;

namespace renrelio.vbecs.DAL.HL7
{
	/// <summary>
	/// The records VBECS users hold locked (dbo.VbecsLock) while they edit them
	/// </summary>
	public static class LockManager
	{
		/// <summary>
		/// Whether the blood unit or its ordered unit is locked in the division
		/// </summary>
		public static bool IsPendingBloodUnitTestLocked(Guid bloodUnitGuid, string bloodUnitId, Guid orderedUnitGuid, string divisionCode)
		{
			// Both guids are checked in one query. Guid.Empty is dropped later, so an empty
			// ordered unit guid does not count as a lock.
			return is_locked(new[] { bloodUnitGuid, orderedUnitGuid }, divisionCode);
		}

		/// <summary>
		/// Whether the patient specimen or one of the ordered tests (their guids separated by commas) is locked in the division
		/// </summary>
		public static bool IsPendingSpecimenTestLocked(Guid patientSpecimenGuid, string orderedTestGuids, string divisionCode)
		{
			// Empty entries are skipped. A malformed guid throws FormatException from Guid.Parse,
			// and a null string throws before any query.
			return is_locked(orderedTestGuids.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(Guid.Parse)
				.Concat(new[] { patientSpecimenGuid }), divisionCode);
		}

		private static bool is_locked(System.Collections.Generic.IEnumerable<Guid> recordGuids, string divisionCode)
		{
			// The guids are sent as one comma-separated string. Any count above zero means locked,
			// and an empty list sends an empty string.
			return new StoredProcedure().GetIntReturnValue("dbo.spHL7GetLockCount", new[]
			{
				StoredProcedure.MakeParameter("@LockRecordGuids", string.Join(",", recordGuids.Where(guid => guid != Guid.Empty)), SqlDbType.VarChar),
				StoredProcedure.MakeParameter("@DivisionCode", divisionCode, SqlDbType.VarChar)
			}) > 0;
		}
	}
}
