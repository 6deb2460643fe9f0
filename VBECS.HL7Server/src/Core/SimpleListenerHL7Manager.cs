/*
 * Routes a raw HL7 message to the parser for the interface it arrived on and returns that parser's
 * acknowledgement. The interface name is compared case-sensitively against five fixed names. The
 * merge and instrument parsers are created for each call, while the other three are called
 * statically. An interface whose name matches none of the five yields null, and the caller then
 * sends no acknowledgement.
 */
using System;
using renrelio.vbecs.DAL.HL7;
using renrelio.vbecs.DAL.HL7.Parsers;
using renrelio.vbecs.DAL.HL7AL;
using renrelio.vbecs.DAL.HL7.OpenLibrary.Messages;
using VBECS.Services.Common.AppServices;
using VBECS.Shared.AppServices;
using GlobalContext = VBECS.Services.Common.AppServices.GlobalContext;

namespace renrelio.VBECS.HL7Server.Core
{
	public class SimpleListenerHL7Manager
	{
		#region Constants

		/// <summary>
		/// These values must equal HL7Interface.InterfaceName exactly, because the switch below
		/// compares them as plain strings.
		/// </summary>
		private const string BCE_COTS_INTERFACE_NAME = "BCE_COTS";
		private const string CPRS_INTERFACE_NAME = "CPRS";
		private const string PATIENT_UPDATE_INTERFACE_NAME = "Patient_Update";
		private const string PATIENT_MERGE_INTERFACE_NAME = "Patient_Merge";
		private const string AUTO_INSTRUMENT_INTERFACE_NAME = "Auto_Instrument";

		#endregion

		#region - Loggers -

		private static readonly ILogger _eventsLogger = LogManager.Instance().LoggerLocator.GetLogger("SystemEvents");
		#endregion

		#region - Constructors -

		/// <summary>
		/// The constructor is private, so the class is used only through its static method.
		/// </summary>
		private SimpleListenerHL7Manager()
		{
		}

		#endregion

		#region - Methods -


		/// <summary>
		/// Processes an HL7 message.
		/// </summary>
		public static HL7ProtocolMessage ProcessIncomingHL7Message(HL7Interface hl7Interface, string message)
		{
			if (message == null)
			{
				throw (new ArgumentNullException("message"));   // Integration and/or unit test(s)
			}

			if (hl7Interface == null)
			{
				throw (new ArgumentNullException("hl7Interface"));   // Integration and/or unit test(s)
			}

			// The full incoming message goes to the events log only for interfaces configured to
			// log events.
			if (hl7Interface.LogEvents)
			{
				_eventsLogger.Info(String.Format("{0}: {1} received message for {2} interface:\n\n{3}", "Incoming Message",
					GlobalContext.Instance().ServiceProperties.Name, hl7Interface.InterfaceName, message));
			}

			switch (hl7Interface.InterfaceName)
			{
				case BCE_COTS_INTERFACE_NAME:
					return BceHL7Parser.ParseHL7Message(hl7Interface, message);
				case CPRS_INTERFACE_NAME:
					return CprsHL7Parser.ParseHL7Message(hl7Interface, message);
				case PATIENT_UPDATE_INTERFACE_NAME:
					return PatientUpdateHL7Parser.ParseHL7Message(hl7Interface, message);
				case PATIENT_MERGE_INTERFACE_NAME:
					// Each message gets its own parser instance here, unlike the three statically
					// called parsers above.
					var patientMergeHl7Parser = new PatientMergeHL7Parser();
					return patientMergeHl7Parser.ParseHL7Message(hl7Interface, message);
				case AUTO_INSTRUMENT_INTERFACE_NAME:
					var autoInstrumentHl7Parser = new AutoInstrumentHL7Parser();
					return autoInstrumentHl7Parser.ParseHL7Message(hl7Interface, message);
			}

			return null;
		}

		#endregion

	}
}
