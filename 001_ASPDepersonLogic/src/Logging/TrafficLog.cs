using Serilog;
using System;

namespace ASP.Deperson.Logic.Logging
{
    /// <summary>
    /// Forgalmi log
    /// </summary>
    public static class TrafficLog
    {
        /// <summary>
        /// Logger
        /// </summary>
        public static ILogger Logger { get; set; }

        /// <summary>
        /// LogTraffic
        /// </summary>
        /// <param name="message">log</param>
        public static void LogTraffic(string message)
        {
            // Logger must be assigned before the first call; nothing here creates a default
            // logger, so an unset Logger throws a NullReferenceException.
            Logger.Information(message);
        }

        /// <summary>
        /// Logger bezárás
        /// </summary>
        public static void CloseAndFlush()
        {
            (Logger as IDisposable)?.Dispose();
        }
    }
}
