using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;
using renrelio.vbecs.Common;
using renrelio.vbecs.ExceptionManagement;

namespace renrelio.vbecs.BOL
{
	/// <summary>
	/// Base of the VBECS reports: the scheduled reports, and printing on the division's report printer
	/// </summary>
	public abstract class VbecsReport
	{
		/// <summary>
		/// Gets or sets whether the report runs from the report schedule
		/// </summary>
		public bool IsScheduled { get; set; }

		/// <summary>
		/// Gets the title printed on top of the report
		/// </summary>
		protected abstract string Title { get; }

		/// <summary>
		/// Gets the scheduled reports in the given status
		/// </summary>
		public static DataTable GetScheduledReports(TaskStatus taskStatus)
		{
			return StoredProcedure.GetDataTable("dbo.spGetScheduledReports",
				StoredProcedure.MakeParameter("@taskstatuscode", Utility.GetTaskStatusCodeFromEnum(taskStatus).ToString(), SqlDbType.VarChar));
		}

		/// <summary>
		/// Gets one scheduled report
		/// </summary>
		public static DataTable GetScheduledReport(Guid scheduledReportGuid)
		{
			return StoredProcedure.GetDataTable("dbo.spGetScheduledReport",
				StoredProcedure.MakeParameter("@scheduledreportguid", scheduledReportGuid, SqlDbType.UniqueIdentifier));
		}

		/// <summary>
		/// Sets the status of a scheduled report; the row version must be the current one
		/// </summary>
		public static void UpdateScheduledReportStatus(Guid scheduledReportGuid, TaskStatus taskStatus, byte[] rowVersion)
		{
			new StoredProcedure().GetIntReturnValue("dbo.spUpdateScheduledReportStatus", new[]
			{
				StoredProcedure.MakeParameter("@scheduledreportguid", scheduledReportGuid, SqlDbType.UniqueIdentifier),
				StoredProcedure.MakeParameter("@taskstatuscode", Utility.GetTaskStatusCodeFromEnum(taskStatus).ToString(), SqlDbType.VarChar),
				StoredProcedure.MakeParameter("@rowversion", rowVersion, SqlDbType.Timestamp)
			});
		}

		/// <summary>
		/// Loads the report's parameters
		/// </summary>
		public abstract void LoadPropertiesFromDataRow(DataRow dataRow);

		/// <summary>
		/// Gets the lines of the report
		/// </summary>
		protected abstract IList<string> GenerateReport();

		/// <summary>
		/// Generates the report and prints it on the report printer of the logon user's division
		/// </summary>
		public void GenerateAndPrintReport()
		{
			var division = StoredProcedure.GetDataTable("dbo.spGetVbecsDivisionByCode",
				StoredProcedure.MakeParameter("@divisioncode", LogonUser.LogonUserDivisionCode, SqlDbType.VarChar)).Rows[0];
			var lines = new List<string>
			{
				Title,
				"Division: " + division["DivisionCode"] + " " + division["DivisionName"],
				"Printed: " + DateTime.Now.ToString("MM/dd/yyyy HH:mm"),
				string.Empty
			};
			lines.AddRange(GenerateReport());
			print(StDbNullConvert.ToString(division["PrinterName"]), lines);
		}

		private void print(string printerName, IList<string> lines)
		{
			if (!PrinterSettings.InstalledPrinters.Cast<string>().Contains(printerName))
			{
				throw new BaseApplicationException("The report printer '" + printerName + "' is not installed", null);
			}
			using (var document = new PrintDocument())
			using (var font = new Font(FontFamily.GenericMonospace, 10))
			{
				document.PrinterSettings.PrinterName = printerName;
				document.DocumentName = Title;
				document.PrintController = new StandardPrintController();
				var next = 0;
				document.PrintPage += (sender, e) =>
				{
					float y = e.MarginBounds.Top;
					while (next < lines.Count && y + font.Height <= e.MarginBounds.Bottom)
					{
						e.Graphics.DrawString(lines[next++], font, Brushes.Black, e.MarginBounds.Left, y);
						y += font.Height;
					}
					e.HasMorePages = next < lines.Count;
				};
				document.Print();
			}
		}
	}
}
