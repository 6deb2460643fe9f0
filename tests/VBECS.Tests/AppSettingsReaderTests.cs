/*
 * Checks the application settings reader of the global context against dbo.VbecsGlobalConfig.
 * GetValue with only a name returns the ReportScheduler row's value, GetValue with an application
 * name reads that application's row, and an unknown name throws ArgumentException.
 */
using System;
using VBECS.Shared.AppServices;
using Xunit;

namespace VBECS.Tests
{
	public class AppSettingsReaderTests
	{
		[Fact]
		public void ReadsTheSettingsOfItsOwnAndOfANamedApplication()
		{
			// A random application name per run keeps the inserted row apart from rows left by
			// earlier runs.
			var otherApplication = "Test" + Guid.NewGuid().ToString("N").Substring(0, 8);
			Database.Scalar("INSERT INTO dbo.VbecsGlobalConfig (ApplicationName, ParameterName, ParameterValue) VALUES (@p0, 'TimeOut', 'other')", otherApplication);
			var reader = GlobalContext.Instance().AppSettingsReader;

			Assert.Equal(int.Parse((string)Database.Scalar("SELECT ParameterValue FROM dbo.VbecsGlobalConfig WHERE ApplicationName = 'ReportScheduler' AND ParameterName = 'TimeOut'")), reader.GetValue<int>("TimeOut"));
			Assert.Equal("other", reader.GetValue<string>(otherApplication, "TimeOut"));
		}

		[Fact]
		public void AMissingSettingIsRefused()
		{
			Assert.Throws<ArgumentException>(() => GlobalContext.Instance().AppSettingsReader.GetValue<int>("NoSuchSetting"));
		}
	}
}
