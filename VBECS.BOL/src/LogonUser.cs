namespace renrelio.vbecs.BOL
{
	/// <summary>
	/// The user VBECS works for
	/// </summary>
	public class LogonUser
	{
		/// <summary>
		/// Gets or sets the division the user works in
		/// </summary>
		public static string LogonUserDivisionCode { get; set; }
	}
}
