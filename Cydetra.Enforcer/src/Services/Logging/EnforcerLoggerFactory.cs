using Microsoft.Extensions.Logging;
using System;

namespace Cydetra.Enforcer.Services.Logging
{
    /// <summary>
    /// Writes the Enforcer's messages to the application's logging, under the category
    /// "Cydetra.Enforcer.{source}"
    /// </summary>
    public class EnforcerLoggerFactory : IEnforcerLoggerFactory
    {
        private readonly ILoggerFactory loggerFactory;

        public EnforcerLoggerFactory(ILoggerFactory loggerFactory)
        {
            this.loggerFactory = loggerFactory ?? throw new ArgumentNullException(nameof(loggerFactory));
        }

        public IEnforcerLogger Create(string source)
        {
            // Example: source "PIP" gives the logger category "Cydetra.Enforcer.PIP".
            return new EnforcerLogger(loggerFactory.CreateLogger($"Cydetra.Enforcer.{source}"));
        }

        private class EnforcerLogger : IEnforcerLogger
        {
            private readonly ILogger logger;

            public EnforcerLogger(ILogger logger)
            {
                this.logger = logger;
            }

            /// <summary>
            /// The message is passed as the message template, so braces in it are read as
            /// placeholders.
            /// </summary>
            public void LogInformation(string message) => logger.LogInformation(message);

            public void LogWarning(string message) => logger.LogWarning(message);
        }
    }
}
