using System;

namespace renrelio.vbecs.DAL.HL7.OpenLibrary
{
	/// <summary>
	/// An HL7 message that VBECS cannot read or send
	/// </summary>
	public class HL7Exception : Exception
	{
		public HL7Exception(string message)
			: base(message)
		{
		}
	}

	/// <summary>
	/// The interface's end point could not be reached, or gave no acknowledgment in time
	/// </summary>
	public class HL7NetworkErrorException : HL7Exception
	{
		public HL7NetworkErrorException(string message)
			: base(message)
		{
		}
	}
}
