using System;
using renrelio.vbecs.Common;
using renrelio.vbecs.DAL.HL7.OpenLibrary;
using renrelio.vbecs.DAL.HL7.OpenLibrary.Messages;
using renrelio.vbecs.DAL.HL7AL;

namespace renrelio.vbecs.DAL.HL7.Parsers
{
	/// <summary>
	/// The results of the blood-bank instruments (ORU^R01): stored as pending tests of their unit or specimen for a
	/// VBECS user to review; AE with the reasons when they cannot be
	/// </summary>
	public class AutoInstrumentHL7Parser
	{
		/// <summary>
		/// Always answers with an ACK: AA only when no error is reported, otherwise AE.
		/// </summary>
		public HL7ProtocolMessage ParseHL7Message(HL7Interface hl7Interface, string message)
		{
			HL7AIOruMessage results;
			try
			{
				results = new HL7AIOruMessage(message);
			}
			catch (FormatException)
			{
				// Any FormatException raised while reading the message is answered with this
				// OBX.14 text.
				return HL7AckMessage.BuildAckMessage(message, AckCodes.AE, "Invalid Observation Date/Time OBX.14.");
			}
			BloodTestPanelName panel;
			// Enum.TryParse matches names case-sensitively, and it also accepts a numeric string.
			if (!Enum.TryParse(results.Obr.TestName, out panel))
			{
				return HL7AckMessage.BuildAckMessage(message, AckCodes.AE, "Unsupported test panel: " + results.Obr.TestName);
			}
			var errors = PendingResultsController.ProcessTestResults(results, panel);
			// Several errors are joined with single spaces into one AE text.
			return errors.Count == 0
				? HL7AckMessage.BuildAckMessage(message, AckCodes.AA, string.Empty)
				: HL7AckMessage.BuildAckMessage(message, AckCodes.AE, string.Join(" ", errors));
		}
	}
}
