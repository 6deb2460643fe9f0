/*
 * Holds process-wide VistALink settings in static fields that the static constructor fills with
 * fixed defaults: ASCII encoding, ten RPC parameters, an empty null marker and a 30-second
 * timeout. Only DefaultRpcRequestTimeout goes further, calling EnsureInitialized on every read.
 * The first completed pass may replace the timeout with the VistAClientTimeout app setting, and
 * the other properties always return their defaults.
 */
using System;
using System.Configuration;
using System.Text;
using System.Reflection;
using VBECS.Shared.AppServices;
using VBECS.Shared.Contracts;
using renrelio.vbecs.Common;

namespace renrelio.vbecs.DAL.VistALink.OpenLibrary
{
	public class GlobalConfig
	{
	    private static Encoding _networkMessageEncoding;
        private static int _maxRpcParametersNumber;
        private static string _rpcXmlNullValue;
        private static Timeout _defaultRpcRequestTimeout;

        private static bool _configurationFromDBAcquired;
        /// <summary>
        /// Serializes the one-time settings load, so concurrent first reads of the timeout run it
        /// once.
        /// </summary>
        private static readonly object Lock;
        private static ILogger _logger;
		private GlobalConfig() {}

        /// <summary>
        /// Lock and logger are created first because EnsureInitialized uses both; the load flag
        /// starts false so the first timeout read consults the settings.
        /// </summary>
        static GlobalConfig()
        {
            Lock = new object();
            _logger = LogManager.Instance().LoggerLocator.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
            _logger.Debug("VistA -> GlobalConfig called");
            SetDefaultHardcodedValues();
            GlobalConfig._configurationFromDBAcquired = false;
        }

        private static void EnsureInitialized()
        {
            _logger.Debug("VistA -> EnsureInitialized");
            // The flag is checked inside the lock, so every call takes the lock even after loading
            // has finished.
            lock (Lock)
            {
                if (_configurationFromDBAcquired)
                    return;
                try
                {
                    // In more than one application we have VBECSAdmin app present
                    // Within the VBECSAdmin the we need to get configuration from Vbecs
                    _defaultRpcRequestTimeout = GlobalContext.Instance().AppSettingsReader.AppName == ApplicationNames.VBECSAdmin
                                                    ? new Timeout(GlobalContext.Instance().AppSettingsReader.GetValue<int>(ApplicationNames.Vbecs, "VistAClientTimeout") * 1000)
                                                    : new Timeout(GlobalContext.Instance().AppSettingsReader.GetValue<int>("VistAClientTimeout") * 1000);
                    _logger.Debug(string.Format("VistAClientTimeout configuration is {1} seconds for application {0}", GlobalContext.Instance().AppSettingsReader.AppName, _defaultRpcRequestTimeout.ToInt32Seconds()));
                }
                catch (ArgumentException ex)
                {
                    // For these three failures the 30-second default stays and loading is still
                    // marked done; any other exception leaves the flag false, so the next read
                    // tries again.
                    _logger.Warn(string.Format("No VistAClientTimeout configuration is not found for {1} application {0}" +
                                               "Use default value {2} seconds{0}" +
                                               "Error message: {3}",
                                               Environment.NewLine, GlobalContext.Instance().AppSettingsReader.AppName,
                                               _defaultRpcRequestTimeout.ToInt32Seconds(), ex.Message));
                }
                catch (ConfigurationErrorsException ex)
                {
                    _logger.Warn(string.Format("No some configuration is not found" +
                                               "{0}Use default value {1} seconds {0}" +
                                               "Error message: {2}",
                                               Environment.NewLine,
                                               _defaultRpcRequestTimeout.ToInt32Seconds(), ex.Message));
                }
                catch (SqlConnectionException ex)
                {
                    _logger.Warn(string.Format("No database connection failed" +
                                               "{0}Use default value {1} seconds {0}" +
                                               "Error message: {2}",
                                               Environment.NewLine,
                                               _defaultRpcRequestTimeout.ToInt32Seconds(), ex.Message));
                }
                // Set even after a caught failure, so the default timeout is kept for the rest of
                // the process.
                _configurationFromDBAcquired = true;
            }
        }

		public static Encoding NetworkMessageEncoding
		{
			get { return _networkMessageEncoding; }
		}
		
		public static int MaxRpcParametersNumber
		{
			get { return _maxRpcParametersNumber; }
		}

		public static string RpcXmlNullValue
		{
			get { return _rpcXmlNullValue; }
		}

        /// <summary>
        /// Reading this property is what triggers the settings load; the other properties never do.
        /// </summary>
        public static Timeout DefaultRpcRequestTimeout
        {
            get 
            {
                EnsureInitialized();
                return _defaultRpcRequestTimeout;
            }
        }

		private static void SetDefaultHardcodedValues()
		{
			_networkMessageEncoding = Encoding.ASCII;
			_maxRpcParametersNumber = 10;
			_rpcXmlNullValue = string.Empty;
            _defaultRpcRequestTimeout = new Timeout(30 * 1000); // 30 seconds
		}
	}

}
