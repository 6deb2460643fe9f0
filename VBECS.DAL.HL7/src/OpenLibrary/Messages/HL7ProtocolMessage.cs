using System.Text;

namespace renrelio.vbecs.DAL.HL7.OpenLibrary.Messages
{
	/// <summary>
	/// An HL7 message: its segments end with carriage returns, the first is MSH
	/// </summary>
	public class HL7ProtocolMessage
	{
		private readonly string _message;

		protected internal HL7ProtocolMessage(string message)
		{
			_message = message;
		}

		public string GetMessage()
		{
			return _message;
		}

		/// <summary>
		/// Returns MSH-10, the message control ID
		/// </summary>
		public string GetMessageControlID()
		{
			var msh = HL7Utility.ParseGetRequiredMessageSegment(_message, SegmentTypeNames.MSH);
			return HL7Utility.ParseGetSegmentData(msh, msh.Substring(3, 1), 9);
		}

		/// <summary>
		/// Returns the message's bytes without the MLLP framing characters
		/// </summary>
		public byte[] ToByteArrayWithoutControlCharacters()
		{
			return Encoding.ASCII.GetBytes(_message);
		}
	}
}
