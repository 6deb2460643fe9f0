namespace renrelio.vbecs.Common
{
	/// <summary>
	/// Conversions between enumerations and the codes the database holds
	/// </summary>
	public static class Utility
	{
		/// <summary>
		/// Gets the TaskStatusCode column value of a task status
		/// </summary>
		public static char GetTaskStatusCodeFromEnum(TaskStatus taskStatus)
		{
			switch (taskStatus)
			{
				case TaskStatus.Due:
					return 'D';
				case TaskStatus.Processing:
					return 'P';
				case TaskStatus.Ready:
					return 'R';
				default:
					return 'A';
			}
		}
	}
}
