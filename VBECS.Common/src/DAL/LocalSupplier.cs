using System;
using System.Data;

namespace renrelio.vbecs.DAL
{
	using Common;

	/// <summary>
	/// The national facilities the divisions' local suppliers come from
	/// </summary>
	public static class LocalSupplier
	{
		/// <summary>
		/// Gets the definition of the national facility (FacilityGuid, FacilityName, FdaRegistrationNumber); an empty
		/// row for a facility that is not in the national list
		/// </summary>
		public static DataRow GetFacilityDefinitionByGuid(Guid facilityGuid)
		{
			var table = StoredProcedure.GetDataTable("dbo.spGetFacilityDefinitionByGuid",
				StoredProcedure.MakeParameter("@facilityguid", facilityGuid, SqlDbType.UniqueIdentifier));
			return table.Rows.Count > 0 ? table.Rows[0] : table.NewRow();
		}
	}
}
