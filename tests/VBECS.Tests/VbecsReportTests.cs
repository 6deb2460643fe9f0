/*
 * Tests the report base class directly. A parameter row lacking the report's own fields is
 * refused, and a division whose printer isn't installed makes printing throw. A status update
 * carrying a row version that an earlier update replaced fails in Postgres and leaves the status
 * unchanged.
 */
using System;
using System.Data;
using System.IO;
using Npgsql;
using renrelio.vbecs.BOL;
using renrelio.vbecs.Common;
using renrelio.vbecs.ExceptionManagement;
using Xunit;

namespace VBECS.Tests
{
	public class VbecsReportTests
	{
		[Fact]
		public void ParametersWithoutTheReportsOwnAreRefused()
		{
			var parameters = new DataSet();
			parameters.ReadXml(new StringReader("<ReportParameters><Parameters><ReportName>x</ReportName><DivisionCode>589</DivisionCode></Parameters></ReportParameters>"));

			// Only ReportName and DivisionCode are present, which is not enough for this report
			// type.
			Assert.Throws<ArgumentException>(() => new GlobalConfigurationReport().LoadPropertiesFromDataRow(parameters.Tables[0].Rows[0]));
		}

		[Fact]
		public void ADivisionPrinterThatIsNotInstalledFailsThePrint()
		{
			LogonUser.LogonUserDivisionCode = Database.AddDivision("NoSuchPrinter");

			Assert.Throws<BaseApplicationException>(() => new GlobalConfigurationReport { ApplicationName = "ReportScheduler" }.GenerateAndPrintReport());
		}

		[Fact]
		public void AStatusChangeWithAStaleRowVersionIsRefused()
		{
			var report = Database.AddDueReport(typeof(GlobalConfigurationReport).FullName, "589");
			var rowVersion = (byte[])VbecsReport.GetScheduledReport(report).Rows[0]["RowVersion"];
			// This update succeeds and changes the stored row version, so rowVersion is stale for
			// the next call.
			VbecsReport.UpdateScheduledReportStatus(report, TaskStatus.Available, rowVersion);

			Assert.Throws<PostgresException>(() => VbecsReport.UpdateScheduledReportStatus(report, TaskStatus.Ready, rowVersion));
			Assert.Equal("A", Database.ReportStatus(report));
		}
	}
}
