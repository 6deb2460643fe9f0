namespace renrelio.vbecs.Common
{
	/// <summary>
	/// What a BPS^O29 message tells BCE COTS of a unit: assigned or crossmatched to the patient (Updated) or issued (Dispensed)
	/// </summary>
	public enum HL7BPDispenseStatus
	{
		Unknown,
		Updated,
		Dispensed
	}
}
