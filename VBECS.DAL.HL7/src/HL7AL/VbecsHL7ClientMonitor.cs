namespace renrelio.vbecs.DAL.HL7AL
{
	using System;
	using System.Data;
	using global::VBECS.Services.Common;
	using renrelio.vbecs.Common;
	using renrelio.vbecs.DAL.HL7.OpenLibrary;
	using renrelio.vbecs.DAL.HL7.OpenLibrary.Messages;
	using System.Data.SqlClient;
    using global::VBECS.Shared.AppServices;
    using System.Threading;
    using System.Text;
	using System.Collections.Concurrent;


    public delegate void BlockingTimerCallback();

	/// <summary>
	/// This class monitors for HL7 Messages to send to VBECS Client Interfaces. 
	/// </summary>
	public class VbecsHL7ClientMonitor : IServer
	{
		/// <summary>
		/// Raised from the timer callback after Stop has already run, with the caught exception
		/// wrapped in ThreadExceptionEventArgs.
		/// </summary>
		public event EventHandler<ThreadExceptionEventArgs> FatalErrorOccured;

        /// <summary>Thread that monitors the HL7 client interface.</summary>
	    private Thread _monitorThread;

        /// <summary>The thread timer.</summary>
		private Timer tmrHl7ClientMonitor = null;


		static VbecsHL7ClientMonitor ()
		{ }

		public VbecsHL7ClientMonitor ()
		{ }


		/// <summary>
		/// The timer is created on a separate thread, so Start returns without waiting for the
		/// first poll.
		/// </summary>
		public void Start ()
		{
			lock(this)
			{
				this._monitorThread = 
                    new Thread(new ThreadStart (TimerStart));
                this._monitorThread.Start ();
            }
		}

		public void Stop() 
		{
			lock(this)
			{
                // Stop before Start finds no thread and does nothing.
                if (this._monitorThread == null)
                {
                    return;
                }

                // Abort only reaches the starter thread while it is still inside TimerStart; the
                // polls run on pool threads, so disposing the timer is what ends them. Join waits
                // at most 5000 ms.
                this._monitorThread.Abort();
                this._monitorThread.Join(5000);
                // The timer is still null when Stop wins the lock before TimerStart has built it.
                this.tmrHl7ClientMonitor?.Dispose();
            }
		}

		/// <summary>
		/// Holds the same lock as Start and Stop, so a Stop waits until the timer field is set. Due
		/// time 0 and period 5000 give a first poll at once, then one every 5 seconds, whether or
		/// not the previous poll has finished.
		/// </summary>
		private void TimerStart() 
		{
			lock(this)
			{
				HL7ClientMonitor monitor = new HL7ClientMonitor();
				this.tmrHl7ClientMonitor = 
                    new Timer(
                    new TimerCallback(state =>
                    {
                        try
                        {
                            monitor.GetAndSendHL7Message(state);
                        }
                        catch (Exception exception)
                        {
                            //Suspend the monitor service and tell its host
                            this.Stop();
                            // Stop runs first, so the timer is disposed before the host hears of
                            // the failure.
                            FatalErrorOccured?.Invoke(this, new ThreadExceptionEventArgs(exception));
                        }
                    }), 
                        null, 0, 5000);
			}
		}

		/// <summary>
		/// This class allows the monitor to configure all settings to operate the monitor as 
		/// both a configurable Windows Service + for a standalone console application.
		/// </summary>
		public class HL7ClientMonitor
		{
            /// <summary>
            /// Alerts and mail failures go to the "SystemEvents" log.
            /// </summary>
            private readonly ILogger _eventsLogger =
                LogManager.Instance().LoggerLocator.GetLogger("SystemEvents");


			/// <summary>
			/// Handles at most one pending message per tick. When no message is pending it returns
			/// without doing anything.
			/// </summary>
			public void GetAndSendHL7Message (object state)
			{
				PendingTransmissionMessage pendingTransmissionMessage = GetHL7MessageFromDb ();

				if (pendingTransmissionMessage != null)
				{
					HL7Interface hl7Interface = HL7Interface.GetInterfaceById (pendingTransmissionMessage.InterfaceId);
					HL7ProtocolMessage hl7Message = GetHL7Message (pendingTransmissionMessage.MessageStream);

					if (hl7Message == null)
					{
						//An empty message cannot be sent: mark it in error so that the messages after it are sent
						HL7MessageLog.UpdateMessageStatus (
							MessageStatus.ERROR,
							pendingTransmissionMessage.MessageControlId, "The message is empty.",
							pendingTransmissionMessage.TransmitCount,
							"VBECS HL7 Client Monitor", UpdateFunction.CLASS_HL7_CLIENT_MONITOR);
						return;
					}

					// At the retry limit the message is marked in error and mailed to the
					// administrator instead of being sent again. The check is an exact match with
					// the limit.
					if (pendingTransmissionMessage.TransmitCount == 
                        Hl7ServerParameterNames.VBECS_ReTransmitAttempts)
					{
						StringBuilder messageTitle = new StringBuilder ();
						messageTitle.Append ("\n\nThe Message ID is: ");
						// The MSH segment of the stored stream stands in for the message ID in the
						// alert text.
						messageTitle.Append (HL7Utility.ParseGetRequiredMessageSegment(
                            pendingTransmissionMessage.MessageStream, 
                            SegmentTypeNames.MSH));
						messageTitle.Append ("\n\nPlease check the server event log for the full HL7 message details.");
						string strMessage =
							"Maximum number of retry attempts met for message: \n\n\n" + 
                            messageTitle.ToString() + "\n HL7 Interface:\n" +
							hl7Interface.GetInstanceData(false);

						//Change the status to error - the outgoing message
						if (hl7Message != null)
						{
							// Uses the control ID parsed from the message, not the
							// MessageControlId column.
							HL7MessageLog.UpdateMessageStatus (
								MessageStatus.ERROR,
								hl7Message.GetMessageControlID(), strMessage,
								pendingTransmissionMessage.TransmitCount,
								"VBECS HL7 Client Monitor", UpdateFunction.CLASS_HL7_CLIENT_MONITOR);
						}

						//Send an Email Message to the Administrator
						var mailMessageProtocol = new HL7MailMessage();
						string subject = "Error Sending Message";
						mailMessageProtocol.SendMessage(Hl7ServerParameterNames.VBECS_EmailAlertAddress, 
							"VbecsHL7ClientMonitor@alerts.example", subject, strMessage);
                        // The same text is logged, because the mail tells the reader to look in
                        // the event log.
                        _eventsLogger.Warn(string.Format("{0}: {1}", "VBECS HL7 Client Monitor", strMessage));
						return;
					}

					if (hl7Message != null)
					{
						try
						{
							// The transmit count is passed on with the message.
							VbecsHL7Bridge.SendVbecsOutboundMessage (hl7Message, hl7Interface, pendingTransmissionMessage.TransmitCount);
						}
						catch (Exception ex)
						{
							// A mail failure is only logged, so the send exception is still the
							// one rethrown to suspend the monitor.
							try
							{
								//Send an Email Message to the Administrator
								HL7MailMessage mailMessageProtocol = new HL7MailMessage ();

							    mailMessageProtocol.SendMessage(Hl7ServerParameterNames.VBECS_EmailAlertAddress,
							        "VbecsHL7ClientMonitor@alerts.example",
							        "Error Sending Message", HL7Utility.GetInnerExceptionFromException(ex));
							}
                            catch (Exception exSendMessage)
                            {
                                _eventsLogger.Error(
                                    string.Format("{0}: {1}",
                                        "VBECS HL7 Client Monitor: Failed to send email. Error: ",	
                                        HL7Utility.GetInnerExceptionFromException (exSendMessage)));
                            }

							//Throw an exception to force suspension of the monitor service.
							throw;
						}
					}
				}
			}


			/// <summary>
			/// This method takes a strin message format and makes it into a HL7 protocol message object.
			/// </summary>
			/// <param name="newMessageData">the HL7 message</param>
			/// <returns></returns>
			private static HL7ProtocolMessage GetHL7Message (string newMessageData)
			{
				HL7ProtocolMessage hl7Message = null;
				var hl7ProtocolMessageFactory = new HL7ProtocolMessageFactory ();

				// An empty stream gives null, which the caller marks in error. A DBNull column
				// reaches here as an empty string, because Convert.ToString turns DBNull into one.
				if (newMessageData != string.Empty)
				{
					hl7Message = hl7ProtocolMessageFactory.ParseCreateHL7ProtocolMessage (
                        newMessageData);
				}

				return hl7Message;
			}


			//**************************************************************************
			/// Method: GetHL7MessageFromDb ()
			/// <summary>
			/// Returns a HL7 Message Data String from the HL7 Database.
			/// This method uses stored procedures to return the data.
			/// </summary>
			/// <returns>Typed HL7 message ready for sending.</returns>
			//**************************************************************************
			private static PendingTransmissionMessage GetHL7MessageFromDb ()
			{
				PendingTransmissionMessage retMessage = null;

				// A null row means nothing is pending. Only this one row is read per call.
				DataRow messageTable = StoredProcedure.GetSingleDataRow (
					"dbo.spHL7GetPendingTransmissionMessages");

				if (messageTable != null)
				{
					retMessage = new PendingTransmissionMessage ();
					retMessage.InterfaceId = Convert.ToInt32 (messageTable["InterfaceId"]);
					retMessage.MessageStream = Convert.ToString (messageTable["MessageStream"]);
					retMessage.TransmitCount= Convert.ToInt32 (messageTable["TransmitCount"]);
					retMessage.MessageControlId = Convert.ToString (messageTable["MessageControlId"]);
				}
				return retMessage;
			}
		}

		//**************************************************************************
		/// Private Class: PendingTransmissionMessage ()
		/// <summary>
		/// This class is a temporaery structure holding message data during database retrievals.
		/// </summary>
		//**************************************************************************
		private sealed class PendingTransmissionMessage
		{
			private int _interfaceId;
			private int _transmitCount;
			private string _messageStream;
			private string _messageControlId;

			internal int InterfaceId
			{
				get { return _interfaceId; }
				set { _interfaceId = value; }
			}
			internal string MessageStream
			{
				get { return _messageStream; }
				set { _messageStream = value; }
			}
			internal int TransmitCount
			{
				get { return _transmitCount; }
				set { _transmitCount = value; }
			}
			internal string MessageControlId
			{
				get { return _messageControlId; }
				set { _messageControlId = value; }
			}
		}

	}
}
