/*
 * Receives raw HL7 messages from connected clients and answers each one with an HL7
 * acknowledgement. The interface is chosen from the MSH sending and receiving applications.
 * client_message_received drives the flow: get_interface_parameters finds the interface and sets
 * flags, ValidateVbecsRequiredMessageContent checks patient name lengths, and accepted messages go
 * to SimpleListenerHL7Manager for parsing. Rejections are answered with AE, or with AA for merges,
 * written to the events log, and e-mailed when an interface is known. ValidatePatientName fills
 * one Hashtable of name errors across calls, and that table is then flattened to two keys.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Reflection;
using System.Text;
using renrelio.VBECS.Communication.Channels;
using renrelio.vbecs.Common;
using renrelio.vbecs.DAL.HL7;
using renrelio.vbecs.DAL.HL7.OpenLibrary;
using renrelio.vbecs.DAL.HL7.OpenLibrary.Messages;
using renrelio.vbecs.DAL.HL7AL;
using renrelio.vbecs.DAL.HL7.Parsers;
using renrelio.VBECS.Communication.Common;
using renrelio.VBECS.Communication.Server;
using renrelio.VBECS.HL7Server.Core;
using renrelio.vbecs.ExceptionManagement;
using VBECS.Shared.AppServices;
using VBECS.Services.Common;
using VBECS.Services.Common.AppServices;
using GlobalContext = VBECS.Services.Common.AppServices.GlobalContext;
using SharedGlobalContext = VBECS.Shared.AppServices.GlobalContext;

namespace renrelio.vbecs.HL7Server
{
	internal class Server : InterfaceServer
	{
		#region Constants

		/// <summary>
		/// Event-log text for messages whose sending/receiving pair matches no interface; only
		/// HandleUnsupportedInterface uses it, and that path sends no e-mail.
		/// </summary>
		private const string UnsupportedInterfaceError = "The Sending and/or Receiving Application(s) in the message are not supported by VBECS in this combination.\n\n";

		#endregion

		#region - Loggers -

		private readonly ILogger _logger = LogManager.Instance().LoggerLocator.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
		private readonly ILogger _eventsLogger = LogManager.Instance().LoggerLocator.GetLogger("SystemEvents");

		/// <summary>
		/// Hands the base InterfaceServer the logger named after this type.
		/// </summary>
		protected override ILogger get_logger()
		{
			return _logger;
		}

		#endregion

		#region - Event Handlers -

		/// <summary>
		/// Logs the message, parses and validates it, creates a response and logs it, and pushes the response.
		/// </summary>
		protected override void client_message_received(Object sender, MessageEventArgs e)
		{

			// Only raw byte messages carry HL7; anything else is logged and dropped without a
			// reply.
			if (!(e.Message is RawDataMessage))
			{
				_logger.Warn(string.Format("Client sent unknown message: [type={0}]", (e.Message == null ? "null" : (e.Message.GetType().ToString()))));
				return;
			}

			// handle HL7
			// message is RawDataMessage
			// basic RawDataMessage -> TextMessage for easy conversion to byte[]
			TextMessage hl7Message = new TextMessage(((RawDataMessage)e.Message).Data);
			// The sender is used both to send the reply and to supply the client IP address for
			// error reports.
			IClientDummy sendingClient = (IClientDummy)sender;

			_logger.Debug("Client sent a message: " + hl7Message.Text
				+ " (Client Id = " + sendingClient.Id + ")");



			// get_interface_parameters fills these flags through ref. Together with the returned
			// interface, they choose one of the five reply paths below.
			bool errorRetrievingInterface = false;
			bool isNonVbecsPatientUpdate = false;
			bool isBceUpdate = false;
			HL7ProtocolMessage ackMessage = null;
			HL7Interface hl7Interface = null;

			try
			{
				hl7Interface = get_interface_parameters(hl7Message.Text, ref isNonVbecsPatientUpdate, ref isBceUpdate,
					ref errorRetrievingInterface);


				// The error flag is checked first because get_interface_parameters can set it
				// after an interface was already found, leaving a non-null interface that must
				// still be rejected with AE.
				if (errorRetrievingInterface || (hl7Interface == null && !isNonVbecsPatientUpdate))
				{
					ackMessage = HandleUnsupportedInterface(hl7Message.Text, sendingClient.EndPoint.Address.ToString());
				}
				else if (hl7Interface == null)
				{
					// Message is not vbecs patient update so force it to be acknowledged and don't send an email.
					ackMessage = HL7AckMessage.BuildAckMessage(hl7Message.Text, AckCodes.AA, string.Empty);
				}
				else if (string.Equals(hl7Interface.InterfaceName, InterfaceName.Auto_Instrument.ToString(),
					StringComparison.Ordinal))
				{
					// Auto_Instrument messages skip the patient-name checks and go straight to the
					// parser.
					ackMessage = SimpleListenerHL7Manager.ProcessIncomingHL7Message(hl7Interface, hl7Message.Text);
				}
				else if (!isBceUpdate || hl7Interface.InterfaceActiveIndicator)
				{
					// Null means every name check passed. A non-null table holds the combined
					// acknowledgement text and the detailed log text.
					Hashtable errorMessageTable = ValidateVbecsRequiredMessageContent(hl7Message.Text);
					//unsupported messages
					if (errorMessageTable != null)
					{
						ackMessage = HandleUnsupportedPatientName(hl7Interface, hl7Message.Text, errorMessageTable,
							sendingClient.EndPoint.Address.ToString());
					}
					else
					{
						ackMessage = SimpleListenerHL7Manager.ProcessIncomingHL7Message(hl7Interface, hl7Message.Text);
					}
				}
				else
				{
					// An inactive Patient_Merge interface takes the message without processing it.
					ackMessage = HL7AckMessage.BuildAckMessage(hl7Message.Text, AckCodes.AA, string.Empty);
				}
				//log outgoing ack message
				if(ackMessage != null)
				{
					// Control characters are stripped from the acknowledgement bytes before
					// sending. A null ack, from an interface name that neither switch knows, sends
					// nothing.
					sendingClient.Send(new RawDataMessage(ackMessage.ToByteArrayWithoutControlCharacters()));

					// The reply is logged when the interface logs events, and also when there is
					// no interface, so replies to unmatched senders and non-VBECS patients are
					// recorded too.
					if ((hl7Interface != null && hl7Interface.LogEvents) || hl7Interface == null)
					{
						// Logging is skipped when there is no service context or name, or when the
						// reply text is empty.
						if (GlobalContext.Instance() != null && GlobalContext.Instance().ServiceProperties != null
							&& GlobalContext.Instance().ServiceProperties.Name != string.Empty
							&& ackMessage.GetMessage().Length > 0 && ackMessage.GetMessage() != string.Empty)
						{
							{
								_eventsLogger.Info("Response Message: \n\n\n" + GlobalContext.Instance().ServiceProperties.Name
								+ " sent message:\n\n" + ackMessage.GetMessage());
							}
						}
					}
				}
			}
			catch (Exception xcp)
			{
				// A parser can throw Hl7AckException carrying a prepared acknowledgement. That ack
				// is still sent so the client gets a reply, and the inner exception, when present,
				// is what gets logged and mailed.
				if (xcp is Hl7AckException)
				{
					var ack = ((Hl7AckException) xcp).Ack;

					if (ack != null)
					{
						sendingClient.Send(new RawDataMessage(ack.ToByteArrayWithoutControlCharacters()));
					}
					xcp = xcp.InnerException ?? xcp;
				}

				_logger.Error(string.Format("Exception occurred while processing client request. Message:\r\n{0}",
					hl7Message.Text), xcp);

				_eventsLogger.Error(string.Format("Exception occurred while processing client request. Message:\r\n{0}",
				   hl7Message.Text), xcp);

				// Do not send e-mail if this is a non-vbecs patient.
				if (hl7Interface == null)
				{
					return;
				}

				// The lambda defers building the formatted exception text until send_mail_message
				// needs it, and lets that method rebuild the text for logging if sending fails.
				send_mail_message(() => BaseApplicationException.FormatExceptionInfoAndDumpToString(xcp), hl7Interface);
			}
		}

		#endregion

		#region - Incoming Message Parser Methods -

		/// <summary>
		/// Looks up the interface from the MSH sending and receiving application values and reports
		/// special cases through the ref flags. A Patient_Update message for a patient VBECS does
		/// not know returns null with isNonVbecsPatientUpdate set, and a Patient_Merge match sets
		/// isBceUpdate. Any exception, including a null message, is logged and turned into
		/// errorRetrievingInterface instead of being thrown. An interface found before the failure
		/// is still returned.
		/// </summary>
		private HL7Interface get_interface_parameters(string message, ref bool isNonVbecsPatientUpdate, ref bool isBceUpdate,
			ref bool errorRetrievingInterface)
		{
			HL7Interface hl7Interface = null;

			try
			{
				if (message == null)
				{
					throw (new ArgumentNullException("message"));   // Integration and/or unit test(s)
				}

				// The first delimiter is the field separator, used below to read the MSH fields
				// and the PID patient id.
				char[] delimiters = HL7Utility.ParseGetMessageDelimiters(message);

				//MSH Segment
				string mshSegment = HL7Utility.ParseGetRequiredMessageSegment(message, SegmentTypeNames.MSH);

				string applicationSendingValue = HL7Utility.ParseGetSegmentData(mshSegment, delimiters[0].ToString(CultureInfo.InvariantCulture), 2);
				string applicationReceivingValue = HL7Utility.ParseGetSegmentData(mshSegment, delimiters[0].ToString(CultureInfo.InvariantCulture), 4);

				// If either value is missing, no lookup is made and null is returned with no flag
				// set, which the caller rejects as unsupported.
				if (applicationSendingValue != null && applicationReceivingValue != null)
				{
					hl7Interface = HL7Interface.GetInterfaceByApplicationIdentifiers(applicationSendingValue, applicationReceivingValue);

					if (hl7Interface != null)
					{
						if (string.Equals(hl7Interface.InterfaceName, InterfaceName.Patient_Update.ToString(), StringComparison.Ordinal))
						{
							string patientId = HL7Utility.ParseGetVistAPatientId(
									HL7Utility.ParseGetRequiredMessageSegment(
										message, SegmentTypeNames.PID), delimiters);

							// Updates for patients outside VBECS drop the interface here, so the
							// caller acknowledges them with AA and sends no e-mail.
							if (!PatientChange.IsVbecsPatient(patientId))
							{
								isNonVbecsPatientUpdate = true;
								hl7Interface = null;
							}
						}
						else if (string.Equals(hl7Interface.InterfaceName, InterfaceName.Patient_Merge.ToString(), StringComparison.Ordinal))
						{
							isBceUpdate = true;
						}
					}
				}
			}
			catch (Exception xcp)
			{
				errorRetrievingInterface = true;

				_eventsLogger.Error(HL7Utility.GetInnerExceptionFromException(xcp));
			}

			return hl7Interface;
		}

		#endregion

		#region - Interface Handlers -

		/// <summary>
		/// Builds an AE acknowledgement and logs a warning that includes the full message. No
		/// interface is passed on, so no e-mail is sent in this case.
		/// </summary>
		private HL7ProtocolMessage HandleUnsupportedInterface(string hl7Message, string ipAddress)
		{
			HL7ProtocolMessage ackMessage = HL7AckMessage.BuildAckMessage(hl7Message, AckCodes.AE,
				"Incorrect or unsupported key identifiers in message. Check HL7 Application Parameters.");

			string eventErrorDetails = send_unsupported_Hl7_message_error_details(ipAddress, hl7Message, UnsupportedInterfaceError, null);
			_eventsLogger.Warn(eventErrorDetails);

			return ackMessage;
		}

		/// <summary>
		/// Builds two texts from one prefix. The e-mail gets the MSH segment as the message ID,
		/// while the returned event-log text gets the whole message. The e-mail copy is taken
		/// before the full message is appended, so the message body never goes into the mail. Mail
		/// is sent only when an interface is given.
		/// </summary>
		private string send_unsupported_Hl7_message_error_details(string ipAddress, string hl7Message, string errorMessage, HL7Interface hl7Interface)
		{
			StringBuilder eventErrorDetails = new StringBuilder();
			eventErrorDetails.Append("The ");
			eventErrorDetails.Append(GlobalContext.Instance().ServiceProperties.Name);
			eventErrorDetails.Append(" Windows Service received an unsupported HL7 message from IP Address ");
			eventErrorDetails.Append(ipAddress);
			eventErrorDetails.Append(".\n\n");
			eventErrorDetails.Append(errorMessage);

			StringBuilder emailMessageBuilder = new StringBuilder(eventErrorDetails.ToString());
			emailMessageBuilder.Append("\n\nThe Message ID is: ");
			emailMessageBuilder.Append(HL7Utility.ParseGetRequiredMessageSegment(hl7Message, SegmentTypeNames.MSH));
			emailMessageBuilder.Append("\n\nPlease check the server event log for the full HL7 message details.");

			if (hl7Interface != null)
			{
				send_mail_message(emailMessageBuilder.ToString, hl7Interface);
			}

			eventErrorDetails.Append("\n\nMessage Received:\n\n");
			eventErrorDetails.Append(hl7Message);

			return eventErrorDetails.ToString();
		}

		/// <summary>
		/// Sends the alert through HL7MailMessage with the interface name in the subject. If
		/// sending throws, the exception is caught and the message text is written to both logs
		/// instead.
		/// </summary>
		private void send_mail_message(Func<string> getMessageText, HL7Interface hl7Interface)
		{
			try
			{
				HL7MailMessage mailMessage = new HL7MailMessage();
				mailMessage.SendMessage(Hl7ServerParameterNames.VBECS_EmailAlertAddress, "vbecs.hl7@alerts.example",
					"Error in VBECS HL7 Listener for " + hl7Interface.InterfaceName, getMessageText());
			}
			catch (Exception xcp)
			{
				_eventsLogger.Error(getMessageText(), xcp);
				_logger.Error(getMessageText(), xcp);
			}
		}

		#endregion

		#region - Utility Methods -

		/// <summary>
		/// Determines whether the HL7 message contains the required data needed to populate the message used by VBECS.
		/// </summary>
		/// <param name="hl7Message">Raw HL7 message string.</param>
		/// <returns>Returns Hashtable of error messages if the message does not contain the required values; otherwise returns null.</returns>
		public static Hashtable ValidateVbecsRequiredMessageContent(string hl7Message)
		{
			if (hl7Message == null)
			{
				throw (new ArgumentNullException("hl7Message"));   // Integration and/or unit test(s)
			}

			// This table stays null unless ValidatePatientName records an error, so null is the
			// success result.
			Hashtable errorMessageTable = null;

			// Parse message segments
			Hashtable messageSegments = ParseGetMessageSegments(hl7Message);

			// ParseGetMessageSegments always returns a table holding at least the PID key, so this
			// branch runs for every non-null message.
			if (messageSegments != null && messageSegments.Count > 0)
			{
				// Get message delimiters
				char[] delimiters = hl7Message.ToCharArray(3, 5);

				// PID Segment
				string pidSegment = messageSegments["PID"] != null ? messageSegments["PID"].ToString() : null;

				// ToCharArray(3, 5) takes the five characters right after "MSH": index 0 is the
				// field separator and index 1 the component separator, following the HL7
				// MSH-1/MSH-2 layout. A missing PID segment is reported as a missing name.
				if (pidSegment != null)
				{
					// Get PID-5 value.
					string patientNameValue = pidSegment.Split(delimiters[0])[5];
					// Index 5 of the split is PID-5, because index 0 holds "PID". Its components
					// are read as last^first^middle^suffix: for example, "DOE^JOHN^A" gives last
					// DOE, first JOHN, middle A and no suffix.
					string[] patientNameParts = patientNameValue.Split(delimiters[1]);

					// Split always returns at least one part. A missing first name becomes an
					// empty string so that ValidatePatientName can read its length.
					if (patientNameParts.Length > 0)
					{
						string lastName = patientNameParts.Length >= 1 ? HL7Utility.ConvertString(patientNameParts[0])
							: null;
						string firstName = patientNameParts.Length >= 2 ? HL7Utility.ConvertString(patientNameParts[1])
							?? string.Empty : string.Empty;
						string middleName = patientNameParts.Length >= 3 ? HL7Utility.ConvertString(patientNameParts[2])
							: null;
						string suffix = patientNameParts.Length >= 4 ? HL7Utility.ConvertString(patientNameParts[3])
							: null;

						ValidatePatientName(lastName, firstName, middleName, suffix, ref errorMessageTable);
					}
				}
				else
				{
					ValidatePatientName(null, null, null, null, ref errorMessageTable);
				}
				// The MRG key exists only when the MSH segment contains MPIF TRIGGER. Field 7 of
				// MRG is validated the same way as PID-5, but values containing "MERGING INTO" are
				// skipped.
				if (messageSegments.ContainsKey("MRG"))
				{
					string mergeSegment = messageSegments["MRG"] != null ? messageSegments["MRG"].ToString() : null;

					if (mergeSegment != null)
					{
						// Get the 'merge info' value.
						string mergePatientNameValue = mergeSegment.Split(delimiters[0])[7];

						// making sure that the "MERGING INTO" value isn't present
						if (mergePatientNameValue.IndexOf("MERGING INTO", StringComparison.Ordinal) == -1)
						{
							string[] patientNameParts = mergePatientNameValue.Split(delimiters[1]);

							if (patientNameParts.Length > 0)
							{
								string lastName = patientNameParts.Length >= 1 ? HL7Utility.ConvertString(patientNameParts[0])
									: null;
								string firstName = patientNameParts.Length >= 2 ? HL7Utility.ConvertString(patientNameParts[1])
									?? string.Empty : string.Empty;
								string middleName = patientNameParts.Length >= 3 ? HL7Utility.ConvertString(patientNameParts[2])
									: null;
								string suffix = patientNameParts.Length >= 4 ? HL7Utility.ConvertString(patientNameParts[3])
									: null;

								ValidatePatientName(lastName, firstName, middleName, suffix, ref errorMessageTable);
							}
						}
					}
					else
					{
						// An expected MRG segment that was not found is reported as a missing
						// name. The not-found key is added only once, even if PID was also
						// missing.
						ValidatePatientName(null, null, null, null, ref errorMessageTable);
					}
				}

				// Flattens the table by joining the distinct acknowledgement texts with spaces.
				// All four oversize errors share one text, so for example an overlong last name
				// plus an overlong full name yields that sentence only once. Hashtable order is
				// unspecified, so the order of differing texts is not fixed.
				if (errorMessageTable != null)
				{
					ArrayList hashTableValues = new ArrayList();
					StringBuilder ackErrorMessage = new StringBuilder();
					foreach (var eachKey in errorMessageTable.Keys)
					{
						if ((string)eachKey != "DetailedErrorMessage")
						{
							var value = errorMessageTable[eachKey];
							if (!hashTableValues.Contains(value))
							{
								hashTableValues.Add(value);
								if (ackErrorMessage.Length > 0)
								{
									ackErrorMessage.Append(" ");
								}
								ackErrorMessage.Append(value);
							}
						}
					}

					// The stored detail is a StringBuilder; ToString turns it into text for the
					// event log.
					string detailedErrorMessage = errorMessageTable.ContainsKey("DetailedErrorMessage") ? errorMessageTable["DetailedErrorMessage"].ToString()
						: null;

					// Replaces the per-error keys with just the two keys that
					// HandleUnsupportedPatientName reads.
					errorMessageTable = new Hashtable
					{
						{"AcknowledgementErrorMessage", ackErrorMessage.ToString()},
						{"DetailedErrorMessage", detailedErrorMessage}
					};
				}
			}

			return errorMessageTable;
		}
		/// <summary>
		/// Determines whether the patient's name in the HL7 message is accepted by VBECS.         
		/// </summary>
		/// <param name="lastName">Patient's last name.</param>
		/// <param name="firstName">Patient's first name.</param>
		/// <param name="middleName">Patient's middle name(s), if any.</param>
		/// <param name="suffix">Patient's suffix name, if any.</param>
		/// <param name="errorMessageTable">ErrorMessageTable with key "AcknowledgementErrorMessage" for an error message, and key "DetailedErrorMessage" for detailed message to the 
		/// event log.</param>
		public static void ValidatePatientName(string lastName, string firstName, string middleName, string suffix,
			ref Hashtable errorMessageTable)
		{
			// Every single name part is compared with this one limit; the full name is checked
			// against a separate setting further down.
			int lastNameMaximumLength =
				SharedGlobalContext.Instance().AppSettingsReader.GetValue<int>("PatientLastNameMaximumLength");
			// The total is last + (first + 1) + (middle + 1) + (suffix + 1), with middle and
			// suffix counted only when present. For example, DOE, JOHN, A gives 3 + 5 + 2 = 10.
			int totalPatientNameCount = 0;
			StringBuilder detailedMessage = null;

			// Detail left by an earlier call, such as PID checks before MRG checks, is reloaded so
			// that new lines are appended to it instead of replacing it.
			if (errorMessageTable != null && errorMessageTable.ContainsKey("DetailedErrorMessage"))
			{
				detailedMessage = new StringBuilder(errorMessageTable["DetailedErrorMessage"].ToString());
			}

			// A null last name records only the not-found error and skips every length check.
			if (lastName == null)
			{
				if (errorMessageTable == null)
				{
					errorMessageTable = new Hashtable();
				}
				// Each error key is added once, so a second call that repeats a failure adds
				// neither a duplicate key nor a duplicate detail line.
				if (!errorMessageTable.ContainsKey("AcknowledgementErrorMessage.PATIENT_NAME_NOT_FOUND"))
				{
					errorMessageTable.Add("AcknowledgementErrorMessage.PATIENT_NAME_NOT_FOUND",
						"The Patient's Last Name or First Name was not found in the HL7 Message.");
					if (detailedMessage == null)
					{
						detailedMessage = new StringBuilder("The Patient's Last Name or First Name was not found in the HL7 Message.");
					}
					else
					{
						detailedMessage.Append("\n").Append("The Patient's Last Name or First Name was not found in the HL7 Message.");
					}
				}
			}
			else
			{
				int lastNameLength = lastName.Length;
				totalPatientNameCount += lastNameLength;
				if (lastNameLength > lastNameMaximumLength)
				{
					if (errorMessageTable == null)
					{
						errorMessageTable = new Hashtable();
					}
					if (!errorMessageTable.ContainsKey("AcknowledgementErrorMessage.PATIENT_LAST_NAME_FIELD_SIZE_NOT_SUPPORTED"))
					{
						errorMessageTable.Add("AcknowledgementErrorMessage.PATIENT_LAST_NAME_FIELD_SIZE_NOT_SUPPORTED",
							"The Patient's Name field size exceeds VBECS maximum supported value.");
						if (detailedMessage == null)
						{
							detailedMessage = new StringBuilder();
						}
						else
						{
							detailedMessage.Append("\n");
						}
						detailedMessage.Append("The Patient's Last Name field size (");
						detailedMessage.Append(lastNameLength);
						detailedMessage.Append(") exceeds VBECS maximum supported value (");
						detailedMessage.Append(lastNameMaximumLength);
						detailedMessage.Append(" characters).");
					}
				}

				// firstName must not be null here; callers pass an empty string when it is absent,
				// and the +1 is still counted for an empty first name.
				int firstNameLength = firstName.Length;
				totalPatientNameCount += firstNameLength + 1;
				if (firstNameLength > lastNameMaximumLength)
				{
					if (errorMessageTable == null)
					{
						errorMessageTable = new Hashtable();
					}
					if (!errorMessageTable.ContainsKey("AcknowledgementErrorMessage.PATIENT_FIRST_NAME_FIELD_SIZE_NOT_SUPPORTED"))
					{
						errorMessageTable.Add("AcknowledgementErrorMessage.PATIENT_FIRST_NAME_FIELD_SIZE_NOT_SUPPORTED",
							"The Patient's Name field size exceeds VBECS maximum supported value.");
						if (detailedMessage == null)
						{
							detailedMessage = new StringBuilder();
						}
						else
						{
							detailedMessage.Append("\n");
						}
						detailedMessage.Append("The Patient's First Name field size (");
						detailedMessage.Append(firstNameLength);
						detailedMessage.Append(") exceeds VBECS maximum supported value (");
						detailedMessage.Append(lastNameMaximumLength);
						detailedMessage.Append(" characters).");
					}
				}

				if (middleName != null)
				{
					int middleNameLength = middleName.Length;
					totalPatientNameCount += middleNameLength + 1;
					if (middleNameLength > lastNameMaximumLength)
					{
						if (errorMessageTable == null)
						{
							errorMessageTable = new Hashtable();
						}
						if (!errorMessageTable.ContainsKey("AcknowledgementErrorMessage.PATIENT_MIDDLE_NAME_FIELD_SIZE_NOT_SUPPORTED"))
						{
							errorMessageTable.Add("AcknowledgementErrorMessage.PATIENT_MIDDLE_NAME_FIELD_SIZE_NOT_SUPPORTED",
								"The Patient's Name field size exceeds VBECS maximum supported value.");
							if (detailedMessage == null)
							{
								detailedMessage = new StringBuilder();
							}
							else
							{
								detailedMessage.Append("\n");
							}
							detailedMessage.Append("The Patient's Middle Name field size (");
							detailedMessage.Append(middleNameLength);
							detailedMessage.Append(") exceeds VBECS maximum supported value (");
							detailedMessage.Append(lastNameMaximumLength);
							detailedMessage.Append(" characters).");
						}
					}
				}

				if (suffix != null)
				{
					int suffixLength = suffix.Length;
					totalPatientNameCount += suffixLength + 1;
					if (suffixLength > lastNameMaximumLength)
					{
						if (errorMessageTable == null)
						{
							errorMessageTable = new Hashtable();
						}
						if (!errorMessageTable.ContainsKey("AcknowledgementErrorMessage.PATIENT_SUFFIX_NAME_FIELD_SIZE_NOT_SUPPORTED"))
						{
							errorMessageTable.Add("AcknowledgementErrorMessage.PATIENT_SUFFIX_NAME_FIELD_SIZE_NOT_SUPPORTED",
								"The Patient's Name field size exceeds VBECS maximum supported value.");
							if (detailedMessage == null)
							{
								detailedMessage = new StringBuilder();
							}
							else
							{
								detailedMessage.Append("\n");
							}
							detailedMessage.Append("The Patient's Suffix Name field size (");
							detailedMessage.Append(suffixLength);
							detailedMessage.Append(") exceeds VBECS maximum supported value (");
							detailedMessage.Append(lastNameMaximumLength);
							detailedMessage.Append(" characters).");
						}
					}
				}

				// This setting is read only when a last name is present.
				int patientNameMaximumLength =
					SharedGlobalContext.Instance().AppSettingsReader.GetValue<int>("PatientFullNameMaximumLength");
				if (totalPatientNameCount > patientNameMaximumLength)
				{
					if (errorMessageTable == null)
					{
						errorMessageTable = new Hashtable();
					}
					if (!errorMessageTable.ContainsKey("AcknowledgementErrorMessage.PATIENT_FULL_NAME_FIELD_SIZE_NOT_SUPPORTED"))
					{
						errorMessageTable.Add("AcknowledgementErrorMessage.PATIENT_FULL_NAME_FIELD_SIZE_NOT_SUPPORTED",
							"The Patient's Name field size exceeds VBECS maximum supported value.");
						if (detailedMessage == null)
						{
							detailedMessage = new StringBuilder();
						}
						else
						{
							detailedMessage.Append("\n");
						}
						detailedMessage.Append("The Patient's Full Name field size (");
						detailedMessage.Append(totalPatientNameCount);
						detailedMessage.Append(") exceeds VBECS maximum supported value (");
						detailedMessage.Append(patientNameMaximumLength);
						detailedMessage.Append(" characters).");
					}
				}
			}

			// The StringBuilder itself is stored, not its text;
			// ValidateVbecsRequiredMessageContent converts it later.
			if (detailedMessage != null && errorMessageTable != null)
			{
				if (errorMessageTable.ContainsKey("DetailedErrorMessage"))
				{
					errorMessageTable["DetailedErrorMessage"] = detailedMessage;
				}
				else
				{
					errorMessageTable.Add("DetailedErrorMessage", detailedMessage);
				}
			}
		}

		#endregion
		/// <summary>
		/// Parses the HL7 message segments.
		/// </summary>
		/// <param name="hl7Message">The HL7 message.</param>
		/// <returns>Hashtable.</returns>
		/// <exception cref="System.ArgumentNullException">
		/// </exception>
		private static Hashtable ParseGetMessageSegments(string hl7Message)
		{
			// Returns a table keyed PID, plus MRG when required, whose values are the raw segment
			// strings, or null for a segment that was not found. Callers rely on these keys always
			// being present.
			if (hl7Message == null)
			{
				throw new ArgumentNullException("hl7Message");   // Integration and/or unit test(s)
			}

			// Vista sends \r rather than \r\n
			string[] messageSegments = hl7Message.Split('\r');

			// CPRS sends a PID and a MRG, and VBECS expects one or both of them.
			int numberOfRequiredMessageSegments = messageSegments[0].IndexOf("MPIF TRIGGER", StringComparison.Ordinal) > -1 ? 2 : 1;

			// Parse out the expected fields from the message.
			int fieldsFound = 0;
			// The MRG key is added only when the first segment contains MPIF TRIGGER; this is how
			// the caller knows whether to validate a merge name.
			Hashtable segmentTable = new Hashtable(numberOfRequiredMessageSegments)
			{
				{"PID", null}
			};
			if (numberOfRequiredMessageSegments == 2)
			{
				segmentTable.Add("MRG", null);
			}

			for (int i = 0; i <= messageSegments.Length - 1; ++i)
			{
				if (messageSegments[i] != null)
				{
					// Segments of three characters or fewer, including the empty one left by a
					// trailing carriage return, are skipped.
					if (messageSegments[i].Length > 3)
					{
						string prefix = messageSegments[i].Substring(0, 3);
						if (prefix == "PID" || (numberOfRequiredMessageSegments == 2
							&& prefix == "MRG"))
						{
							segmentTable[prefix] = messageSegments[i];
							fieldsFound += 1;
							// Each matching segment counts toward the total, so when only PID is
							// required the scan stops at the first PID and any later PID is
							// ignored.
							if (fieldsFound == numberOfRequiredMessageSegments)
							{
								break; // Only break after all fields have been set.
							}
						}
					}
				}
			}

			return segmentTable;
		}

		/// <summary>
		/// Chooses the rejection reply by interface name. BCE_COTS, CPRS and Patient_Update get AE
		/// with the combined error text, while Patient_Merge gets AA and its failure is only
		/// logged. Any other name leaves the ack null, so the caller sends nothing. In every case
		/// the detailed text is logged and, because an interface is passed, also e-mailed.
		/// </summary>
		private HL7ProtocolMessage HandleUnsupportedPatientName(HL7Interface hl7Interface, string hl7Message, Hashtable errorMessageTable, string ipAddress)
		{
			HL7ProtocolMessage ackMessage = null;
			string ackErrorMessage = errorMessageTable.ContainsKey("AcknowledgementErrorMessage")
				? errorMessageTable["AcknowledgementErrorMessage"].ToString() : string.Empty;
			string detailedErrorMessage = errorMessageTable.ContainsKey("DetailedErrorMessage")
				? errorMessageTable["DetailedErrorMessage"].ToString() : string.Empty;

			switch (hl7Interface.InterfaceName)
			{
				case "BCE_COTS":
				case "CPRS":
				case "Patient_Update":
					{
						ackMessage = HL7AckMessage.BuildAckMessage(hl7Message, AckCodes.AE, ackErrorMessage);

						break;
					}
				case "Patient_Merge":
					{
						// For BCE, 'AA' ack is returned even if error is found.
						_logger.Info("PatientMerge sends AA ACK but it failed with: " + ackErrorMessage);
						ackMessage = HL7AckMessage.BuildAckMessage(hl7Message, AckCodes.AA, string.Empty);
						break;
					}
			}

			string eventErrorDetails = send_unsupported_Hl7_message_error_details(ipAddress, hl7Message, detailedErrorMessage, hl7Interface);
			_eventsLogger.Error(eventErrorDetails);

			return ackMessage;
		}
	}
}
