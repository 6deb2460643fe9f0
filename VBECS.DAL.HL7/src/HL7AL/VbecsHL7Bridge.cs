namespace renrelio.vbecs.DAL.HL7AL
{
	using System;
	using System.Data;
	using System.Data.SqlClient;
    using global::VBECS.Shared.AppServices;
    using DAL.HL7.OpenLibrary;
	using DAL.HL7.OpenLibrary.Messages;
	using Common;



	//**************************************************************
	/// <summary>
	/// This class provides access to HL7 Messaging and HL7 database tables. 
	/// </summary>
	public class VbecsHL7Bridge
	{
        private static readonly ILogger _eventsLogger =
           LogManager.Instance().LoggerLocator.GetLogger("SystemEvents");

		private const string LAST_UPDATE_USER_PARAMETER_NAME  = "@LastUpdateUser";
		private const string LAST_UPDATE_USER_PARAMETER_VALUE   = "CPRS";
		private const string LAST_UPDATE_FUNCTION_PARAMETER_NAME = "@LastUpdateFunctionId";
	
		//**************************************************************************
		/// Constructor: VbecsHL7Bridge ().
		/// <summary>
		/// Creates a new instance.
		/// </summary>
		//**************************************************************************
		public VbecsHL7Bridge ()
		{
		}

		//**************************************************************************
		/// Method: MakeLastUpdateUserSqlParam ()
		/// <summary>
		/// Builds the LastUpdateUser parameter.
		/// </summary>
		/// <returns>New SqlParameter-LastUpdateUser</returns>
		// *************************************************************************
		static SqlParameter MakeLastUpdateUserSqlParam ()
		{
			// Every update made through this bridge is recorded as done by the fixed user CPRS.
			SqlParameter param = new SqlParameter (VbecsHL7Bridge.LAST_UPDATE_USER_PARAMETER_NAME, VbecsHL7Bridge.LAST_UPDATE_USER_PARAMETER_VALUE);
			param.DbType = DbType.String;
			return param;
		}

		//**************************************************************************
		/// Method: MakeLastUpdateFunctionSqlParam ()
		/// <summary>
		/// Builds the LastUpdateFunction parameter.
		/// </summary>
		/// <returns>New SqlParameter-LastUpdateFunction</returns>
		//**************************************************************************
		static SqlParameter MakeLastUpdateFunctionSqlParam ()
		{
			SqlParameter lastUpdateFunctionParam =
				new SqlParameter(VbecsHL7Bridge.LAST_UPDATE_FUNCTION_PARAMETER_NAME, UpdateFunction.DALHL7BRIDGE);
			// The enum value is passed to the procedure as a 32-bit integer.
			lastUpdateFunctionParam.DbType = DbType.Int32;
			return lastUpdateFunctionParam;
		}


		//**************************************************************************
		/// Method: SendVbecsOutboundMessage ()
		/// <summary>
		/// Sends a VBECS HL7 Message to an external application interface.
		/// </summary>
		/// <remarks>
		/// This method is designed to be called within a Try/Catch/Finally block.
		/// </remarks>
		/// <param name="hl7Message">The HL7 Message to send.</param>
		/// <param name="hl7Interface">The HL7Interface to send message to.</param>
		/// <param name="transmitCount">The number of times the message has been transmitted.
		/// Used to determine when to stop retrying to send a VBECS HL7 message when failures occur.</param>
		//**************************************************************************
		public static void SendVbecsOutboundMessage (HL7ProtocolMessage hl7Message, HL7Interface hl7Interface, int transmitCount)
		{
			// Used as the source label for status updates and error log entries.
			const string MESSAGE_TYPE = "VBECS HL7 Client Monitor";
			string hl7AckMessage;

			// Checked before the try so that a null message fails at once, rather than reaching
			// the catch block, which reads the message's control ID.
			if (hl7Message == null) { throw new ArgumentNullException ("hl7Message"); }

			try
			{
				var brokerClient = new VbecsHL7Broker ();
				//Attempt the transfer
				if (brokerClient.Logon (hl7Interface))
				{
					if (hl7Interface.LogEvents)
					{
						string eventData = "HL7 Message: \n " + hl7Message.GetMessage() + "\nOn Address\\Port: \n " +
                            hl7Interface.InterfaceEndPointAddress + "\\" + hl7Interface.InterfacePortNumber +
                            System.Diagnostics.EventLogEntryType.Information;
                        string eventType = "Outbound message to " + hl7Interface.InterfaceName;
                        _eventsLogger.Info(string.Format("{0}: {1}", eventType, eventData));
					}

					HL7ProtocolMessage hl7AckProtocolMessage = brokerClient.ExecuteHL7Send (hl7Message);

					if (hl7Interface.LogEvents)
					{
                        hl7AckMessage = "Response message from " + hl7Interface.InterfaceName;
                        _eventsLogger.Info(string.Format("{0}: {1}", hl7AckMessage, hl7AckProtocolMessage.GetMessage()));
					}

					// The message has already been sent at this point. A failure while logging the
					// acknowledgement is only written to the event log and is never rethrown, so
					// the message is not set back to PENDING and not resent.
					try
					{
						UpdateFunction updateFunctionCode = UpdateFunction.DALHL7BRIDGE;
						// This is an ordinal, case-sensitive match. Only the patient
						// administration interface gets the ADT insert code, and every other
						// interface keeps the bridge code.
						if (string.Equals (hl7Interface.InterfaceName, InterfaceName.PATIENT_ADMINISTRATION.ToString ()))
						{
							updateFunctionCode = UpdateFunction.HL7_MESSAGE_LOG_INSERT_INBOUND_ADT;
						}
						
						//Record the incoming message receipt to the completion table.
						var messageDataForMessageLogInsert = 
                            HL7MessageLog.GetMessageDataForMessageLogInsert (
                                hl7AckProtocolMessage.GetMessage(), MessageStatus.COMPLETE, hl7Interface, updateFunctionCode);
						
                        HL7MessageLog.InsertMessageLog (messageDataForMessageLogInsert);
						
                        // Links the outbound message's control ID to the control ID of its
                        // acknowledgement.
                        HL7MessageLog.InsertAckMessageControlId(hl7Message.GetMessageControlID(), hl7AckProtocolMessage.GetMessageControlID(),
                            MessageStatus.COMPLETE, hl7Interface.InterfaceName, UpdateFunction.CLASS_HL7_CLIENT_MONITOR);
					}
					catch (Exception innerException)
					{
						hl7AckMessage = "Error Inserting into MessageLog table: \n" + innerException.Message;
                        _eventsLogger.Error(string.Format("{0}: {1}", MESSAGE_TYPE + ", Interface Name: " + hl7Interface.InterfaceName, hl7AckMessage));
					}
				}
				else
				{
                    // A failed logon is treated like a retryable failure. The status goes back to
                    // PENDING with no error text, and the transmit count is raised by one, so a
                    // count of 2 is stored as 3.
                    HL7MessageLog.UpdateMessageStatus(MessageStatus.PENDING, 
                        hl7Message.GetMessageControlID(), null, transmitCount + 1, MESSAGE_TYPE, UpdateFunction.CLASS_HL7_CLIENT_MONITOR);
				}
			}
			catch (HL7NetworkErrorException ex)
			{
                // Only network errors are caught here. Any other exception goes up to the caller,
                // so callers must wrap this call in their own try/catch. A network failure leaves
                // the message PENDING, with the error text recorded and the count raised by one.
                HL7MessageLog.UpdateMessageStatus(MessageStatus.PENDING, 
                    hl7Message.GetMessageControlID(), ex.Message, transmitCount + 1, MESSAGE_TYPE, UpdateFunction.CLASS_HL7_CLIENT_MONITOR);
			}
		}


		//**************************************************************************
		/// Method: GetNextVbecsOrderNumber ()
		/// <summary>
		/// Takes the next Vbecs Order Number from the HL7MessageLog table.
		/// </summary>
		/// <returns>Returns the next Vbecs Order Number to use.</returns>
		//***************************************************************************
		public static int GetNextVbecsOrderNumber ()
		{
			SqlParameter [] sqlParam = 
				{
                    new SqlParameter(LAST_UPDATE_USER_PARAMETER_NAME,SqlDbType.VarChar)
                    , new SqlParameter(LAST_UPDATE_FUNCTION_PARAMETER_NAME, SqlDbType.Int)                    
				};

			//Populate the SQl Parameter Array
			sqlParam[0] = MakeLastUpdateUserSqlParam ();
			sqlParam[1] = MakeLastUpdateFunctionSqlParam ();

			// Expects the procedure to return at least one table with one row. An empty result
			// throws an index error, and a null VbecsOrderNumber makes Convert.ToInt32 throw
			// InvalidCastException.
			DataTable orderNumberTable = StoredProcedure.GetData (
				"dbo.spHL7GetNextVbecsOrderNumber",
				sqlParam).Tables[0];
			return Convert.ToInt32 (orderNumberTable.Rows[0]["VbecsOrderNumber"]);
		}

		//**************************************************************************
		/// Method: BuildHL7ProtocolMessage ()
		/// <summary>
		/// Returns a HL7 Protocol Message Object from a Message String.
		/// </summary>
		/// <param name="hl7Message">Message to Parse string into a message object.</param>
		/// <returns>HL7 Protocol Message Object.</returns>
		//**************************************************************************
		public static HL7ProtocolMessage BuildHL7ProtocolMessage (string hl7Message)
		{
			if (hl7Message == null) { throw new ArgumentNullException ("hl7Message"); }

			var hl7ProtocolMessageFactory = new HL7ProtocolMessageFactory ();
			return hl7ProtocolMessageFactory.ParseCreateHL7ProtocolMessage (hl7Message);
		}




	}
	//****************************************************************************************************
	/// Class: VbecsHL7Broker ()
	/// <summary>
	/// This class is overridden in order to handle Custom HL7 Publish and subscribe messaging.
	/// </summary>
	//****************************************************************************************************
	class VbecsHL7Broker : HL7Broker
	{
		//**************************************************************************
		/// Overridden Constructor : VbecsHL7Broker ()
		/// <summary>
		/// Constructor.
		/// </summary>
		//**************************************************************************
		internal VbecsHL7Broker ()
		{}
	}
}
