using System;
using System.Data;
using System.Data.SqlClient;
using renrelio.vbecs.Common;
using renrelio.vbecs.DAL.HL7.OpenLibrary;

namespace renrelio.vbecs.DAL.HL7AL
{
	/// <summary>
	/// The HL7 message log (dbo.HL7MessageLog): the messages VBECS sends and their acknowledgments
	/// </summary>
	public static class HL7MessageLog
	{
		/// <summary>
		/// Returns the row that dbo.spHL7InsertMessageLog takes to log the message
		/// </summary>
		public static DataTable GetMessageDataForMessageLogInsert(string message, MessageStatus status, HL7Interface hl7Interface, UpdateFunction updateFunction)
		{
			var table = new DataTable("HL7MessageLog");
			table.Columns.Add("MessageControlId", typeof(string));
			table.Columns.Add("InterfaceId", typeof(int));
			table.Columns.Add("MessageStream", typeof(string));
			table.Columns.Add("MessageStatusCode", typeof(string));
			table.Columns.Add("LastUpdateUser", typeof(string));
			table.Columns.Add("LastUpdateFunctionId", typeof(int));
			var msh = HL7Utility.ParseGetRequiredMessageSegment(message, SegmentTypeNames.MSH);
			table.Rows.Add(HL7Utility.ParseGetSegmentData(msh, msh.Substring(3, 1), 9), hl7Interface.InterfaceId, message,
				((char)status).ToString(), Environment.UserName, (int)updateFunction);
			return table;
		}

		/// <summary>
		/// Logs the messages of the rows in one transaction; returns 0 when all are logged
		/// </summary>
		public static int InsertMessageLog(DataTable messageLogData)
		{
			return new StoredProcedure().TransactionalGetValue("dbo.spHL7InsertMessageLog", messageLogData);
		}

		/// <summary>
		/// Records the acknowledgment's control ID and the status of the acknowledged message
		/// </summary>
		public static void InsertAckMessageControlId(string messageControlId, string ackMessageControlId, MessageStatus status, string interfaceName, UpdateFunction updateFunction)
		{
			new StoredProcedure().GetIntReturnValue("dbo.spHL7InsertAckMessageControlId", new[]
			{
				StoredProcedure.MakeParameter("@MessageControlId", messageControlId, SqlDbType.VarChar),
				StoredProcedure.MakeParameter("@AckMessageControlId", ackMessageControlId, SqlDbType.VarChar),
				StoredProcedure.MakeParameter("@MessageStatusCode", ((char)status).ToString(), SqlDbType.VarChar),
				StoredProcedure.MakeParameter("@InterfaceName", interfaceName, SqlDbType.VarChar),
				StoredProcedure.MakeParameter("@LastUpdateUser", Environment.UserName, SqlDbType.VarChar),
				StoredProcedure.MakeParameter("@LastUpdateFunctionId", updateFunction, SqlDbType.Int)
			});
		}

		/// <summary>
		/// Sets the status, error text and transmit count of the message
		/// </summary>
		public static void UpdateMessageStatus(MessageStatus status, string messageControlId, string errorText, int transmitCount, string lastUpdateUser, UpdateFunction updateFunction)
		{
			new StoredProcedure().GetIntReturnValue("dbo.spHL7UpdateMessageStatus", new[]
			{
				StoredProcedure.MakeParameter("@MessageStatusCode", ((char)status).ToString(), SqlDbType.VarChar),
				StoredProcedure.MakeParameter("@MessageControlId", messageControlId, SqlDbType.VarChar),
				StoredProcedure.MakeParameter("@MessageErrorText", errorText, SqlDbType.VarChar),
				StoredProcedure.MakeParameter("@TransmitCount", transmitCount, SqlDbType.Int),
				StoredProcedure.MakeParameter("@LastUpdateUser", lastUpdateUser, SqlDbType.VarChar),
				StoredProcedure.MakeParameter("@LastUpdateFunctionId", updateFunction, SqlDbType.Int)
			});
		}
	}
}
