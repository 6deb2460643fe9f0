namespace renrelio.vbecs.Common.StrRes
{
	/// <summary>
	/// A message text of the VBECS string resources
	/// </summary>
	public class StringResourceItem
	{
		public StringResourceItem(string resString)
		{
			ResString = resString;
		}

		/// <summary>
		/// Gets the message text
		/// </summary>
		public string ResString { get; }
	}
}
