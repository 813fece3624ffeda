/*
 * Singleton that configures NLog on the first access to Instance and exposes one named logger. The
 * constructor sets up NLog's internal error log, publishes the version and the application
 * directory as global context values, and loads NLog.config from that directory. It then writes
 * the version as the first entry.
 */
using System.IO;
using NLog;
using NLog.Common;
using NLog.Config;

namespace BraroLin.TSC.Logging
{
    /// <summary>
    /// Сервис ведения логов
    /// </summary>
    public class LoggingService : Singleton<LoggingService>
    {
        #region Constructors and destructor

        /// <summary>
        /// Singleton constructor
        /// </summary>
        private LoggingService()
        {
            // Настройка внутреннего логирования NLog
            InternalLogger.LogFile = @"C:\Nlog.errors.txt";
            InternalLogger.LogLevel = LogLevel.Error;

            // Настройка внешнего логирования
            GlobalDiagnosticsContext.Set("version", Utils.GetVersion());
            // These values are set before the configuration loads, so layouts in NLog.config can
            // refer to them.
            GlobalDiagnosticsContext.Set("appdir", Utils.AppDir);
            var config = new XmlLoggingConfiguration(Path.Combine(Utils.AppDir, "NLog.config"));
            LogManager.Configuration = config;

            // Записываем версию приложения в лог-файл
            Log.Info(() => "Версия: " + Utils.GetVersion());
        }

        #endregion

        #region Properties

        public Logger Log
        {
            get { return LogManager.GetLogger("BraroLin.TSC.Logger"); }
        }

        #endregion

        #region Public methods
        
        public void Flush()
        {
            LogManager.Flush();
        }

        #endregion
    }
}
