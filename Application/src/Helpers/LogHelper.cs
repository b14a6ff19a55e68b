/*
 * Formats log lines and exception text for NLog. Every public level method funnels into Log, which
 * builds the tagged text and passes it to the logger with any exception attached.
 * ConstructLogMessage stands apart and only formats an exception chain into text.
 */
using System;
using System.Collections.Generic;
using System.Text;
using NLog;

namespace Application.Helpers
{
    /// <summary>
    /// Writes "[tag] message key=value ..." lines through the given NLog logger.
    /// </summary>
    public static class LogHelper
    {
        public static void LogDebug(Logger logger, string tag, string message, Dictionary<string, object> parameters = null)
            => Log(logger, LogLevel.Debug, tag, message, null, parameters);

        public static void LogInfo(Logger logger, string tag, string message, Dictionary<string, object> parameters = null)
            => Log(logger, LogLevel.Info, tag, message, null, parameters);

        public static void LogWarn(Logger logger, string tag, string message, Dictionary<string, object> parameters = null)
            => Log(logger, LogLevel.Warn, tag, message, null, parameters);

        public static void LogError(Logger logger, string tag, string message, Dictionary<string, object> parameters = null)
            => Log(logger, LogLevel.Error, tag, message, null, parameters);

        /// <summary>
        /// When no message is given, the exception's own message is used. When both are null, the
        /// line has only the tag, because a null interpolates as empty.
        /// </summary>
        public static void LogError(Logger logger, string tag, Exception exception, string message = null, Dictionary<string, object> parameters = null)
            => Log(logger, LogLevel.Error, tag, message ?? exception?.Message, exception, parameters);

        /// <summary>
        /// The exception chain, outermost first, one "Type: message" line each, then the stack trace.
        /// </summary>
        public static StringBuilder ConstructLogMessage(Exception exception)
        {
            var message = new StringBuilder();
            // Follows InnerException links, so an exception that wraps one inner exception gives
            // two lines. A null exception gives no lines and no stack trace.
            for (var current = exception; current != null; current = current.InnerException)
            {
                message.AppendLine($"{current.GetType().FullName}: {current.Message}");
            }

            // Only the outermost exception's stack trace is added, after the last type line.
            return message.Append(exception?.StackTrace);
        }

        private static void Log(Logger logger, LogLevel level, string tag, string message, Exception exception, Dictionary<string, object> parameters)
        {
            var text = new StringBuilder($"[{tag}] {message}");
            if (parameters != null)
            {
                // Pairs are added in the dictionary's enumeration order, so { "id": 5 } turns
                // "[Tag] Saved" into "[Tag] Saved id=5". A null value prints as empty after the
                // equals sign.
                foreach (var parameter in parameters)
                {
                    text.Append($" {parameter.Key}={parameter.Value}");
                }
            }

            // No format parameters, so braces in the text (JSON, for one) are written as they are.
            logger.Log(new LogEventInfo(level, logger.Name, null, text.ToString(), null, exception));
        }
    }
}
