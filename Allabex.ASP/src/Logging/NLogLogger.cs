/*
 * Adapts an NLog logger to ILogger, mapping the info, warning and error calls to NLog's Info, Warn
 * and Error. Instance and Initialize both return null when loading the NLog assembly fails.
 * Otherwise they wrap the shared NLog logger that Default creates on first use.
 */
#region Using directives

using System.Reflection;
using NLog;

#endregion

namespace Allabex.ASP.Logging
{
    public sealed class NLogLogger : ILogger
    {
        private NLog.Logger logger;

        private static NLog.Logger m_Default;

        private NLogLogger(NLog.Logger logger)
        {
            this.logger = logger;
        }

        #region ILogger implementation

        public void LogInfo(string text)
        {
            logger.Info(text);
        }

        public void LogWarning(string text)
        {
            logger.Warn(text);
        }

        public void LogError(string text)
        {
            logger.Error(text);
        }

        #endregion

        public static ILogger Instance
        {
            get
            {
                if (!NLogLogger.IsPresent) { return null; }
                return new NLogLogger(NLogLogger.Default);
            }
        }

        public static NLog.Logger Default
        {
            get
            {
                if (m_Default == null)
                {
                  // GetCurrentClassLogger names the logger after the class that calls it, so every
                  // wrapper logs under NLogLogger's own name.
                  m_Default = NLog.LogManager.GetCurrentClassLogger();
                }
                return m_Default;
            }
        }

        private static bool IsPresent
        {
            get
            {
                try
                {
                    // Loads by simple name on each check; any load failure is caught and reported
                    // as absent.
                    Assembly.Load("NLog");
                    return true;
                }
                catch
                {
                    return false;
                }
            }
        }

        internal static ILogger Initialize()
        {
            if (!NLogLogger.IsPresent) { return null; }
            return new NLogLogger(NLogLogger.Default);
        }
    }
}
