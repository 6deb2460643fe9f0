namespace renrelio.vbecs.Common
{
	/// <summary>
	/// Conversions between enumerations and the codes the database holds, and of names to text
	/// </summary>
	public static class Utility
	{
		/// <summary>
		/// Spells a name written in camel case as words: "GetOrderedTest" gives "Get Ordered Test"
		/// </summary>
		public static string ParseStringwithSpaces(string text)
		{
			return System.Text.RegularExpressions.Regex.Replace(text, "(?<=[a-z])(?=[A-Z])", " ");
		}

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
