using System;
using NLog;

namespace FenleLio.Connector.Common
{
    /// <summary>
    /// Process-wide error log of the connector; logs nothing until Init is called.
    /// </summary>
    public static class LogHelper
    {
        private static ILogger _logger;

        public static void Init(LogFactory logFactory)
        {
            _logger = logFactory.GetLogger(typeof(LogHelper).Namespace);
        }

        public static void LogError(Exception exception)
        {
            _logger?.Error(exception, exception?.Message);
        }

        public static void LogError(Exception exception, string message)
        {
            _logger?.Error(exception, message);
        }
    }
}
