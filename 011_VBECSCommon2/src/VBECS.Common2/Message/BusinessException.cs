namespace VBECS.Common2.Message
{
	public enum BusinessExceptionEnum
	{
		Default,
		Validation,
		Operational,
		Informational
	}
}
