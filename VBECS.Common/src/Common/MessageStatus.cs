namespace renrelio.vbecs.Common
{
	/// <summary>
	/// Status of a message in the HL7 message log; the value is its MessageStatusCode
	/// </summary>
	public enum MessageStatus
	{
		Ready = 'R',
		PENDING = 'P',
		COMPLETE = 'C',
		ERROR = 'E'
	}
}
