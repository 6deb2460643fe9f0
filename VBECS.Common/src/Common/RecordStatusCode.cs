namespace renrelio.vbecs.Common
{
	/// <summary>
	/// Status of a record; the value is its RecordStatusCode. FacilityActive is a national facility that a
	/// division has no local supplier for yet.
	/// </summary>
	public enum RecordStatusCode
	{
		Active = 'A',
		Inactive = 'I',
		FacilityActive = 'F'
	}
}
