/*
 * Runs the scheduler end to end. It seeds a division that uses the report printer and adds two due
 * reports, one naming a type that doesn't exist. It then starts the server from the Spring
 * contexts and polls until the known report is ready and a print job has completed. Afterwards it
 * checks that the known report is ready and the unknown one is due again.
 */
using System;
using System.Diagnostics;
using System.Threading;
using renrelio.vbecs.BOL;
using Spring.Context.Support;
using VBECS.Services.Common.AppServices;
using VBECS.Shared.DependencyInjection;
using Xunit;

namespace VBECS.Tests
{
	/// <summary>
	/// The Report Scheduler as the service host starts it: its deployment's Spring XML names the server
	/// </summary>
	public class ReportSchedulerTests
	{
		[Fact]
		public void DueReportsArePrintedAndMarkedReadyAndAReportThatFailsIsDueAgain()
		{
			var division = Database.AddDivision(Database.ReportPrinter);
			var jobsBefore = Database.CompletedPrintJobs();
			var unknownReport = Database.AddDueReport("renrelio.vbecs.BOL.NoSuchReport", division);
			var report = Database.AddDueReport(typeof(GlobalConfigurationReport).FullName, division);

			// Set before GlobalContext.Instance() is read, so the server it returns comes from
			// these two Spring files.
			DiContext.AppContext = new XmlApplicationContext("file://Spring.Common.xml", "file://Spring.xml");
			var server = GlobalContext.Instance().Server;
			server.Start();
			try
			{
				var watch = Stopwatch.StartNew();
				// Polls every half second for up to 40 seconds and stops once the status is R and
				// the completed-job count has moved. The asserts below still run if the deadline
				// passes first.
				while ((Database.ReportStatus(report) != "R" || Database.CompletedPrintJobs() == jobsBefore) && watch.Elapsed < TimeSpan.FromSeconds(40))
				{
					Thread.Sleep(500);
				}
			}
			finally
			{
				server.Stop();
			}

			Assert.Equal("R", Database.ReportStatus(report));
			Assert.Equal(jobsBefore + 1, Database.CompletedPrintJobs());
			Assert.Equal("D", Database.ReportStatus(unknownReport));
			// The unknown report is left due (status D), so its row is deleted here.
			Database.Scalar("DELETE FROM dbo.ScheduledReport WHERE ScheduledReportGuid = @p0", unknownReport);
		}
	}
}
