/*
 * Builds the texts reporting instrument results that were not stored because a VBECS user locked
 * the blood unit, or the specimen or its tests; each text asks for the results to be sent again.
 */
namespace renrelio.vbecs.Common.StrRes
{
	/// <summary>
	/// Validation messages
	/// </summary>
	public static class ValidMsg
	{
		public static class Locking
		{
			public static StringResourceItem PendingBloodUnitTestExists(string unitId)
			{
				return new StringResourceItem("Blood unit {0} is locked by a VBECS user; its instrument results were not stored. Send them again when the unit is released.");
			}

			public static StringResourceItem PendingSpecimenTestExists(string specimenUid)
			{
				return new StringResourceItem("Specimen {0} or its tests are locked by a VBECS user; its instrument results were not stored. Send them again when they are released.");
			}
		}
	}
}
