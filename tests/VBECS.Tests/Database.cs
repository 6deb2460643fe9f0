/*
 * Gives tests direct access to the VBECS database through the VbecsSQLServerDB connection string,
 * and to the CUPS queue of the report printer. Scalar opens a new connection for each call and
 * binds its values in order as @p0, @p1 and so on. AddDivision, AddDueReport and ReportStatus
 * build on it to seed a division and a scheduled report and to read that report's status.
 * CompletedPrintJobs asks lpstat instead.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using Npgsql;

namespace VBECS.Tests
{
	/// <summary>
	/// Test data in the VBECS database that the README's script creates, and the CUPS queue of the report printer
	/// </summary>
	internal static class Database
	{
		public const string ReportPrinter = "VBECS_Reports";

		public static object Scalar(string sql, params object[] values)
		{
			using (var connection = new NpgsqlConnection(ConfigurationManager.ConnectionStrings["VbecsSQLServerDB"].ConnectionString))
			{
				connection.Open();
				using (var command = new NpgsqlCommand(sql, connection))
				{
					for (var i = 0; i < values.Length; i++)
					{
						// Names follow position, so values[0] answers @p0 and values[1] answers
						// @p1.
						command.Parameters.AddWithValue("p" + i, values[i]);
					}
					// Returns the first column of the first row, or null when there is none.
					return command.ExecuteScalar();
				}
			}
		}

		public static string AddDivision(string printerName)
		{
			// Next's upper bound is exclusive, so codes run from 10000 to 99998.
			var code = new Random().Next(10000, 99999).ToString();
			Scalar("INSERT INTO dbo.VamcDivision (DivisionGuid, DivisionCode, DivisionName, PrinterName, FacilityGuid) VALUES (@p0, @p1, 'Test Division', @p2, @p3)",
				Guid.NewGuid(), code, printerName, Guid.Parse("5c2e4b8a-1d3f-4a6b-9c7d-8e0f1a2b3c01"));
			return code;
		}

		public static Guid AddDueReport(string reportName, string divisionCode)
		{
			var guid = Guid.NewGuid();
			// The XML ties the report to the division code and to the ReportScheduler application.
			Scalar("INSERT INTO dbo.ScheduledReport (ScheduledReportGuid, ReportParameters, TaskStatusCode) VALUES (@p0, @p1, 'D')", guid,
				"<ReportParameters><Parameters><ReportName>" + reportName + "</ReportName><DivisionCode>" + divisionCode
				+ "</DivisionCode><ApplicationName>ReportScheduler</ApplicationName></Parameters></ReportParameters>");
			return guid;
		}

		public static string ReportStatus(Guid guid)
		{
			return (string)Scalar("SELECT TaskStatusCode::text FROM dbo.ScheduledReport WHERE ScheduledReportGuid = @p0", guid);
		}

		/// <summary>
		/// Counts the jobs the report printer's queue has completed
		/// </summary>
		public static int CompletedPrintJobs()
		{
			var lpstat = Process.Start(new ProcessStartInfo("lpstat", "-W completed -o " + ReportPrinter) { RedirectStandardOutput = true, UseShellExecute = false });
			var output = lpstat.StandardOutput.ReadToEnd();
			lpstat.WaitForExit();
			// Each completed job prints one non-empty line, so the line count is the job count; no
			// output gives 0.
			return output.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).Length;
		}
	}
}
