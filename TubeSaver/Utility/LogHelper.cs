/*
 * Holds one process-wide ILogger and forwards each static Log call to it. InitLogger must run
 * before any other member; until then _logger is null and every Log call throws
 * NullReferenceException. PrintLog echoes to the console under a version header and also writes an
 * error-level entry.
 */
using System;
using System.Runtime.CompilerServices;

namespace TubeSaver.Utility
{
    /// <summary>
    /// 日志帮助类
    /// </summary>
    public static class LogHelper
    {
        private static ILogger _logger;
        /// <summary>
        /// 初始化日志
        /// </summary>
        /// <param name="logger">日志类Logger</param>
        public static void InitLogger(ILogger logger, Action<ILogger> configureLog)
        {
            _logger = logger;
            // The callback gets the instance that was just stored, so it can configure that
            // instance before the first log call.
            configureLog(_logger);
        }

        public static void LogDebug(string message, params object[] args)
        {
            _logger.LogDebug(message, args);
        }

        public static void LogDebug(string message, Exception exception, params object[] args)
        {
            _logger.LogDebug(message, exception, args);
        }

        public static void LogFatal(string message, params object[] args)
        {
            _logger.LogFatal(message, args);
        }

        public static void LogFatal(string message, Exception exception, params object[] args)
        {
            _logger.LogFatal(message, exception, args);
        }

        public static void LogInfo(string message, params object[] args)
        {
            _logger.LogInfo(message, args);
        }

        public static void LogWarning(string message, params object[] args)
        {
            _logger.LogWarning(message, args);
        }

        public static void LogError(string message, params object[] args)
        {
            _logger.LogError(message, args);
        }

        public static void LogError(string message, Exception exception, params object[] args)
        {
            _logger.LogError(message, exception, args);
        }
        
        public static void PrintLog(string content, ConsoleColor? color = null, bool allowPrintToFile = false, bool consoleLog = true)
        {
            try
            {
                // For content "done", result is a line break, the starred header with the entry
                // assembly's version, a line break, "done" and a final line break.
                // GetEntryAssembly can return null, and the resulting exception falls into the
                // catch below.
                string result = string.Format("\r\n****** Downloader Version: {0} ******\r\n{1}\r\n", System.Reflection.Assembly.GetEntryAssembly().GetName().Version.ToString(), content);
                if (consoleLog)
                {
                    if (color.HasValue)
                    {
                        System.Console.ForegroundColor = color.Value;
                    }
                    System.Console.WriteLine(result);
                    if (color.HasValue)
                    {
                        // Resets the colour to White, not to the colour the console had before the
                        // call.
                        System.Console.ForegroundColor = ConsoleColor.White;
                    }
                }
                // Written at error level whether or not it was shown on the console. Any exception
                // in this method is swallowed, so PrintLog never throws.
                LogError(result);
            }
            catch { }
        }
    }
}
