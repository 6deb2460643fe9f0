namespace renrelio.vbecs.Common
{
	/// <summary>
	/// Names of the HL7 interfaces (InterfaceName of dbo.HL7Interface)
	/// </summary>
	public enum InterfaceName
	{
		CPRS,
		BCE_COTS,
		Auto_Instrument,
		Patient_Update,
		Patient_Merge,
		PATIENT_ADMINISTRATION
	}
}
