using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Logging;
using GalviZa.Manager.Api.Models;
using GalviZa.Manager.BusinessLogic.Constants;
using Microsoft.Extensions.DependencyInjection;
using Serilog;
using Serilog.Events;

namespace Microsoft.AspNetCore.Builder
{
    /// <summary>
    /// Sets up Serilog console logging from the LoggingSettings options at the configured minimum
    /// level and output template.
    /// </summary>
    public static class LoggingExtensions
    {
        /// <summary>
        /// Configures the logging provider to the one defined in appsettings.json
        /// In order to avoid the numerous configuration options that most of these frameworks offer we are allowing for just one.
        /// This way we can make sure The library works with the Logging library it was designed for.
        /// </summary>
        /// <param name="app">IApplicationBuilder used to get the settings service</param>
        /// <param name="loggerFactory">The logger factory that will be added to the configuration</param>
        public static void ConfigureLoggingProvider(this IApplicationBuilder app, ILoggerFactory loggerFactory)
        {
            var loggingSettings = app.ApplicationServices.GetService<Microsoft.Extensions.Options.IOptions<LoggingSettings>>();
            var loggingProvider = loggingSettings.Value.LoggingProvider;
            var loggingMinimumLevel = loggingSettings.Value.LoggingMinimumLevel;
            var logOutputTemplate = loggingSettings.Value.LoggingOutputTemplate;

            loggingProvider.ToUpper();

            // Serilog supports pretty printed log messages
            loggerFactory.AddSerilog();
            // Log.Logger is static, so this replaces the logger for every Serilog call in the
            // process. AddSerilog above has no logger argument, so it writes through this one.
            Log.Logger = new LoggerConfiguration()
                .MinimumLevel.Is(ConvertSeriLogLevel(loggingMinimumLevel))
                .WriteTo.LiterateConsole(outputTemplate: logOutputTemplate)
                .CreateLogger();

            // Used by constants to print message that contains the logger provider name
            Log.Logger.Information(MessageConstants.LoggingProviderSerilog, "Console");
        }

        /// <summary>
        /// Maps the configured level name to a Serilog level. A null name throws at
        /// ToUpperInvariant.
        /// </summary>
        private static LogEventLevel ConvertSeriLogLevel(string logLevel)
        {

            // Matching ignores case, so "warn", "Warn" and "WARN" all map to Warning.
            switch (logLevel.ToUpperInvariant())
            {
                case "DBG":
                case "DEBUG":
                    return LogEventLevel.Debug;
                case "INFORMATION":
                case "INFO":
                    return LogEventLevel.Information;
                case "WARN":
                case "WARNING":
                    return LogEventLevel.Warning;
                case "ERR":
                case "ERROR":
                    return LogEventLevel.Error;
                // "CRITICAL" maps to Fatal, the highest Serilog level.
                case "CRITICAL":
                    return LogEventLevel.Fatal;
                case "VERBOSE":
                    return LogEventLevel.Verbose;
                // Any other text, including "TRACE" or "FATAL", falls back to Debug instead of
                // stopping startup.
                default:
                    // Unknown values default to debug
                    return LogEventLevel.Debug;
            }
        }
    }
}
