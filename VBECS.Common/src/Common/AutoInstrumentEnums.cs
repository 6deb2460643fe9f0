namespace renrelio.vbecs.Common
{
	/// <summary>
	/// The test panels an instrument reports (OBR-4 of its results)
	/// </summary>
	public enum BloodTestPanelName
	{
		CrossMatch,
		UnitAboRh,
		AntigenTyping,
		UnitWeakD,
		AntibodyScreen,
		AntiD1AndAntiD2,
		TypeAndScreen
	}

	/// <summary>
	/// Status of a pending test result (PendingTestStatusId)
	/// </summary>
	public enum PendingTestStatus
	{
		Pending = 1
	}

	/// <summary>
	/// Observation result status (OBX-11)
	/// </summary>
	public enum ObservationResultStatus
	{
		Final,
		Preliminary,
		Corrected,
		Unknown
	}
}
