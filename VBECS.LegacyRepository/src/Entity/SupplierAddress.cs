/*
 * Holds a supplier address keyed by a Guid: three address lines, city, state code, zip code and a
 * row-version byte array.
 */
using System;

namespace VBECS.LegacyRepository.Entity
{
	internal class SupplierAddress
	{
		public Guid Id { get; set; }
		public string AddressLine1 { get; set; }
		public string AddressLine2 { get; set; }
		public string AddressLine3 { get; set; }
		public string City { get; set; }
		public string StateCode { get; set; }
		public string ZipCode { get; set; }
		public byte[] RowVersion { get; set; }
	}
}
