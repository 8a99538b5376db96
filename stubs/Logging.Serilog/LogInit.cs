// Stand-in for LogInit of the maker's IXVEVO.Logging.Serilog library, which no registry serves; it logs through the real Serilog packages.
using System;
using System.Collections.Specialized;
using Serilog;
using Serilog.Events;

namespace IXVEVO.Logging.Serilog
{
    /// <summary>
    /// Sets up Serilog's static logger.
    /// </summary>
    public static class LogInit
    {
        /// <summary>
        /// Creates the logger from settings and sets it as Log.Logger.
        /// </summary>
        /// <param name="settings">logging:filePath, logging:destination (Files) and logging:level (a Serilog level name).</param>
        /// <returns>The logger.</returns>
        public static ILogger CreateLogger(NameValueCollection settings)
        {
            if (!Enum.TryParse(settings["logging:level"], true, out LogEventLevel level))
            {
                level = LogEventLevel.Information;
            }

            LoggerConfiguration config = new LoggerConfiguration().MinimumLevel.Is(level);
            if (string.Equals(settings["logging:destination"], "Files", StringComparison.OrdinalIgnoreCase))
            {
                config.WriteTo.File(settings["logging:filePath"]);
            }

            Log.Logger = config.CreateLogger();
            return Log.Logger;
        }
    }
}
