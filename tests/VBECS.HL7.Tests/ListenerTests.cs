/*
 * Checks the listener's answers to an unknown sending application, to patient names whose parts
 * have various lengths, and to merges. The merge case is also sent with the merge interface
 * switched off.
 */
using System;
using Xunit;

namespace VBECS.Tests
{
	/// <summary>
	/// The listener's rules before a message reaches its interface's parser
	/// </summary>
	[Collection("Listener")]
	public class ListenerTests
	{
		[Fact]
		public void AMessageFromAnUnknownApplicationGetsAnApplicationError()
		{
			// The answer swaps sender and receiver and returns AE with the message's control id
			// U1.
			var ack = Listener.Send("MSH|^~\\&|NOSUCHAPP|589|VBECS|589|20261210120000||ADT^A08|U1|P|2.4\rPID|||1^^^^PI||DOE^JOHN\r");

			Assert.StartsWith("MSH|^~\\&|VBECS|589|NOSUCHAPP|589|", ack[0]);
			Assert.StartsWith("MSA|AE|U1|", ack[1]);
		}

		[Theory]
		[InlineData(36, 4, 0, 0, "AE")]
		[InlineData(3, 36, 0, 0, "AE")]
		[InlineData(3, 4, 36, 0, "AE")]
		[InlineData(3, 4, 1, 36, "AE")]
		[InlineData(34, 30, 0, 0, "AE")]
		[InlineData(0, 0, 0, 0, "AE")]
		[InlineData(35, 24, 0, 0, "AA")]
		public void APatientNameBreakingALengthRuleGetsAnApplicationError(int last, int first, int middle, int suffix, string code)
		{
			var patientId = PatientParserTests.AddPatient();
			// Parts are joined with ^, and a middle name or suffix is added only when its length
			// is above zero. For (3, 4, 1, 36) the name is "LLL^FFFF^M^" followed by 36 S's. Any
			// single part of 36 fails, as do 34 and 30 together, while 35 and 24 pass.
			var name = new string('L', last) + "^" + new string('F', first) + (middle > 0 ? "^" + new string('M', middle) : "") + (suffix > 0 ? "^" + new string('S', suffix) : "");

			Assert.StartsWith("MSA|" + code + "|P" + patientId, Listener.Send(PatientParserTests.Update(patientId, name))[1]);
		}

		[Fact]
		public void AMergeIsAcceptedWhateverItsNamesAndWhenItsInterfaceIsOff()
		{
			var merge = "MSH|^~\\&|MPIF TRIGGER|589|VBECS|589|20261210120000||ADT^A40|M1|P|2.4\rPID|||1^^^^PI||DOE^JOHN\rMRG|2^^^^PI||||||DOE\r";

			Assert.Equal("MSA|AA|M1", Listener.Send(merge)[1]);
			Assert.Equal("MSA|AA|M1", Listener.Send(merge.Replace("DOE^JOHN", "LASTNAMEOFFORTYCHARACTERSXXXXXXXXXXXXXX^JOHN"))[1]);

			// Switches the merge interface off in the global config; the finally block turns it
			// back on.
			Database.Scalar("UPDATE dbo.VbecsGlobalConfig SET ParameterValue = 'false' WHERE ParameterName = 'Interface_Patient_Merge_IsActive'");
			try
			{
				Assert.Equal("MSA|AA|M1", Listener.Send(merge)[1]);
			}
			finally
			{
				Database.Scalar("UPDATE dbo.VbecsGlobalConfig SET ParameterValue = 'true' WHERE ParameterName = 'Interface_Patient_Merge_IsActive'");
			}
		}
	}
}
