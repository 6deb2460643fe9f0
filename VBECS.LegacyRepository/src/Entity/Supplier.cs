/*
 * Holds one supplier row as read by SupplierFinder.load, with its address nested as a
 * SupplierAddress.
 */
using System;
using renrelio.vbecs.Common;

namespace VBECS.LegacyRepository.Entity
{
	internal class Supplier
	{
		#region Properties

		/// <summary>
		/// Filled from FacilityGuid when the status is FacilityActive, and from LocalSupplierGuid
		/// for any other status.
		/// </summary>
		public Guid Id { get; set; }

		public string FacilityName { get; set; }

		public string FdaRegistrationNumber { get; set; }

		public string IccbbaRegistrationNumber { get; set; }

		public bool LabelUnitIdTrimIndicator { get; set; }

		public string FacilityPrefix { get; set; }

		public string PhoneNumber { get; set; }

		public string FaxNumber { get; set; }

		public bool TestingIndicator { get; set; }

		public bool IsCollectionFacility { get; set; }

		public RecordStatusCode RecordStatusCode { get; set; }

		public SupplierAddress Address { get; set; }

		/// <summary>
		/// Filled from the same RowVersion column as Address.RowVersion.
		/// </summary>
		public byte[] RowVersion { get; set; }

		#endregion
	}
}
