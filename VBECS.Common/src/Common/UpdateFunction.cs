namespace renrelio.vbecs.Common
{
	/// <summary>
	/// The function that last updated a row (LastUpdateFunctionId)
	/// </summary>
	public enum UpdateFunction
	{
		DALHL7BRIDGE = 1,
		HL7_MESSAGE_LOG_INSERT_INBOUND_ADT = 2,
		CLASS_HL7_CLIENT_MONITOR = 3,
		HL7NewCPRSOrder = 4,
		HL7AutoInstrumentInterface = 5,
		CommitMessagePreferences = 6,
		ConstructAndSendBPS = 7
	}
}
