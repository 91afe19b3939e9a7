/*
 * Wraps a log4net logger behind the ILogger methods. Configure loads a log4net XML file, and
 * CreateLogger picks the named or typed logger. Each Log method formats its message with invariant
 * culture and passes it to TraceInternal, which maps the trace level to the matching log4net call.
 * A CreateLogger call must come before any logging, because every Log method uses the field it
 * sets. Null or whitespace messages are dropped, and the exception overloads also drop the entry
 * when the exception is null.
 */
using System.Globalization;
using System;
using log4net;
using log4net.Config;
using System.IO;
using System.Diagnostics;

namespace TubeSaver.Utility
{
    public class Log4netLogger : ILogger
    {
        /// <summary>
        /// Null until a CreateLogger overload runs; a log call before that fails in TraceInternal
        /// with a NullReferenceException, which is not caught there.
        /// </summary>
        private ILog _log4netLogger;

        public Log4netLogger() { }
        
        public void Configure(string log4netConfigPath)
        {
            if (string.IsNullOrEmpty(log4netConfigPath)) { throw new ArgumentNullException("log4netConfigPath is null."); }
            // ConfigureAndWatch also watches the file and reapplies it when it changes, so edits
            // take effect while the program runs.
            XmlConfigurator.ConfigureAndWatch(new FileInfo(log4netConfigPath));
        }

        public void CreateLogger(string name)
        {
            if (string.IsNullOrEmpty(name)) { throw new ArgumentNullException("logger name is null."); }
            // log4net returns the same logger for the same name, so repeated calls with one name
            // share its level and appenders.
            _log4netLogger = LogManager.GetLogger(name);
        }
        
        public void CreateLogger(Type type)
        {
            if (type == null) { throw new ArgumentNullException("type is null."); }
            _log4netLogger = LogManager.GetLogger(type);
        }

        #region ILogging Members

        public void LogDebug(string message, params object[] args)
        {
            if (!string.IsNullOrWhiteSpace(message))
            {
                // The message is a composite format string: "Got {0} files" with 3 gives "Got 3
                // files". Literal braces must be written as {{ and }}, or string.Format throws
                // FormatException.
                var logMessage = string.Format(CultureInfo.InvariantCulture, message, args);
                TraceInternal(TraceEventType.Verbose, logMessage, null);
            }
        }

        public void LogDebug(string message, Exception exception, params object[] args)
        {
            if (!string.IsNullOrWhiteSpace(message) && exception != null)
            {
                var logMessage = string.Format(CultureInfo.InvariantCulture, message, args);
                var exceptionMessage = exception.ToString();
                // The exception text is added to the message, as in "Save failed
                // Exception:System.IO.IOException: ...", and the exception object is also passed
                // on to log4net.
                var fullMessage = string.Format(CultureInfo.InvariantCulture, "{0} Exception:{1}", logMessage,
                                                exceptionMessage);

                TraceInternal(TraceEventType.Verbose, fullMessage, exception);
            }
        }

        public void LogFatal(string message, params object[] args)
        {
            if (!string.IsNullOrWhiteSpace(message))
            {
                var logMessage = string.Format(CultureInfo.InvariantCulture, message, args);
                TraceInternal(TraceEventType.Critical, logMessage, null);
            }
        }

        public void LogFatal(string message, Exception exception, params object[] args)
        {
            if (!string.IsNullOrWhiteSpace(message) && exception != null)
            {
                var logMessage = string.Format(CultureInfo.InvariantCulture, message, args);
                var exceptionMessage = exception.ToString();
                var fullMessage = string.Format(CultureInfo.InvariantCulture, "{0} Exception:{1}", logMessage,
                                                exceptionMessage);

                TraceInternal(TraceEventType.Critical, fullMessage, exception);
            }
        }

        public void LogInfo(string message, params object[] args)
        {
            if (!string.IsNullOrWhiteSpace(message))
            {
                var logMessage = string.Format(CultureInfo.InvariantCulture, message, args);
                TraceInternal(TraceEventType.Information, logMessage, null);
            }
        }

        public void LogWarning(string message, params object[] args)
        {
            if (!string.IsNullOrWhiteSpace(message))
            {
                var logMessage = string.Format(CultureInfo.InvariantCulture, message, args);
                TraceInternal(TraceEventType.Warning, logMessage, null);
            }
        }

        public void LogError(string message, params object[] args)
        {
            if (!string.IsNullOrWhiteSpace(message))
            {
                var logMessage = string.Format(CultureInfo.InvariantCulture, message, args);
                TraceInternal(TraceEventType.Error, logMessage, null);
            }
        }

        public void LogError(string message, Exception exception, params object[] args)
        {
            if (!string.IsNullOrWhiteSpace(message) && exception != null)
            {
                var logMessage = string.Format(CultureInfo.InvariantCulture, message, args);
                var exceptionMessage = exception.ToString();
                var fullMessage = string.Format(CultureInfo.InvariantCulture, "{0} Exception:{1}", logMessage,
                                                exceptionMessage);

                TraceInternal(TraceEventType.Error, fullMessage, exception);
            }
        }

        #endregion

        #region Internals

        /// <summary>
        /// Only the five event types that the Log methods send are handled; any other
        /// TraceEventType, such as Start or Stop, logs nothing.
        /// </summary>
        private void TraceInternal(TraceEventType eventType, string message, Exception exception)
        {
            // Only a SecurityException from the log4net call is swallowed; any other exception
            // reaches the caller of the Log method.
            try
            {
                switch (eventType)
                {
                    case TraceEventType.Information:
                        _log4netLogger.Info(message, exception);
                        break;

                    case TraceEventType.Warning:
                        _log4netLogger.Warn(message, exception);
                        break;

                    case TraceEventType.Error:
                        _log4netLogger.Error(message, exception);
                        break;

                    case TraceEventType.Critical:
                        _log4netLogger.Fatal(message, exception);
                        break;

                    case TraceEventType.Verbose:
                        _log4netLogger.Debug(message, exception);
                        break;
                }
            }
            catch (System.Security.SecurityException) { }
        }
        
        #endregion
    }
}
