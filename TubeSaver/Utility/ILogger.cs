using System;

namespace TubeSaver.Utility
{
    public interface ILogger
    {
        /// <summary>
        /// Only debug, fatal and error have overloads with an exception; info and warning take only
        /// a message and its args.
        /// </summary>
        void LogDebug(string message, params object[] args);

        void LogDebug(string message, Exception exception, params object[] args);

        void LogFatal(string message, params object[] args);

        void LogFatal(string message, Exception exception, params object[] args);

        void LogInfo(string message, params object[] args);

        void LogWarning(string message, params object[] args);

        void LogError(string message, params object[] args);

        void LogError(string message, Exception exception, params object[] args);
    }
}
