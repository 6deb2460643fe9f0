namespace renrelio.vbecs.Common
{
	/// <summary>
	/// Status of a task (scheduled report, ordered test)
	/// </summary>
	public enum TaskStatus
	{
		Due,
		Processing,
		Ready,
		Available
	}
}
