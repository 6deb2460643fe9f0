/*
 * Runs scheduled reports each time a wrapped timing server raises TimeoutElapsed, and passes that
 * server's fatal errors on through FatalErrorOccured. Start builds the timing server from the
 * TimeOut setting and subscribes the handler, and Stop drops it so a later Start builds a new one.
 * Each due row is marked Processing, built from its parameter XML and printed, then marked Ready,
 * or Due again on failure.
 */
using System;
using System.Data;
using System.IO;
using System.Reflection;
using System.Threading;
using renrelio.vbecs.BOL;
using renrelio.vbecs.Common;
using VBECS.Services.Common.Timing;
using VBECS.Shared.AppServices;

namespace renrelio.VBECS.ReportSchedulerServer
{
    internal class Server : renrelio.vbecs.Common.IServer
    {
        public event EventHandler<ThreadExceptionEventArgs> FatalErrorOccured;
        private readonly ILogger _logger = LogManager.Instance().LoggerLocator.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private readonly ILogger _eventsLogger = LogManager.Instance().LoggerLocator.GetLogger(@"SystemEvents");
        private global::VBECS.Services.Common.Timing.IServer _server;

        public void Start()
        {
            // A second Start does nothing while a server exists, so the handler is not subscribed
            // twice.
            if (_server != null) return;

            int timeOut = GlobalContext.Instance().AppSettingsReader.GetValue<int>("TimeOut");

            _server = new SynchronousServer(timeOut);
            _server.TimeoutElapsed += ServerOnTimeoutElapsed;
            _server.FatalErrorOccured += (sender, args) =>
            {
                FatalErrorOccured?.Invoke(sender, args);
            };
            _server.Start();
            _logger.Debug(@"A server started");
        }

        private void ServerOnTimeoutElapsed(object sender, EventArgs eventArgs)
        {
            try
            {
                _logger.Debug(@"Get Scheduled Reports");
                DataTable scheduledReports = VbecsReport.GetScheduledReports(TaskStatus.Due);
                _logger.Debug(@"Reports#: " + scheduledReports.Rows.Count);

                //Run Report
                foreach (DataRow drScheduled in scheduledReports.Rows)
                {
                    _logger.Debug(@"Start Processing Report");
                    // This update sits outside the inner try, so a failure here ends the whole
                    // pass and skips the remaining rows.
                    VbecsReport.UpdateScheduledReportStatus((Guid)drScheduled["ScheduledReportGuid"], TaskStatus.Processing, (byte[])drScheduled["RowVersion"]);

                    try
                    {
                        // The first row of the first table in the parameter XML holds the report
                        // name, division code and report properties.
                        System.Xml.XmlReader xmlReader = new System.Xml.XmlTextReader(new StringReader(drScheduled["ReportParameters"].ToString())) { DtdProcessing = System.Xml.DtdProcessing.Prohibit };
                        DataSet dsParams = new DataSet();
                        dsParams.ReadXml(xmlReader);
                        DataRow drParams = dsParams.Tables[0].Rows[0];
                        string reportName = drParams["ReportName"].ToString();
                        LogonUser.LogonUserDivisionCode = drParams["DivisionCode"].ToString();
                        // The report type is created by name from the VBECS.BOL assembly; a name
                        // that does not give a VbecsReport fails the cast and goes to the catch
                        // below.
                        VbecsReport report = (VbecsReport)Activator.CreateInstance(@"VBECS.BOL", reportName).Unwrap();
                        report.LoadPropertiesFromDataRow(drParams);
                        report.IsScheduled = true;
                        report.GenerateAndPrintReport();

                        // The Processing update changed the row, so its RowVersion is read again
                        // before the next status write.
                        DataTable refreshedSchedTable = VbecsReport.GetScheduledReport((Guid)drScheduled["ScheduledReportGuid"]);
                        VbecsReport.UpdateScheduledReportStatus((Guid)drScheduled["ScheduledReportGuid"], TaskStatus.Ready, (byte[])refreshedSchedTable.Rows[0]["RowVersion"]);
                    }
                    catch (Exception exception)
                    {
                        // The report is due again, and the reports after it are run
                        _logger.Error(exception.Message, exception);
                        _eventsLogger.Error(exception.Message);
                        DataTable failedSchedTable = VbecsReport.GetScheduledReport((Guid)drScheduled["ScheduledReportGuid"]);
                        VbecsReport.UpdateScheduledReportStatus((Guid)drScheduled["ScheduledReportGuid"], TaskStatus.Due, (byte[])failedSchedTable.Rows[0]["RowVersion"]);
                    }
                }
            }
            catch(Exception exception)
            {
                // Errors here end this pass without rethrowing, so the timing server keeps
                // running.
                _logger.Error(exception.Message);
                _eventsLogger.Error(exception.Message);
            }
        }

        public void Stop()
        {
            if (_server == null) return;
            _server.Stop();
            // Clearing the field lets a later Start build and subscribe a fresh server.
            _server = null;
            _logger.Debug(@"A server stopped");
        }
    }
}
