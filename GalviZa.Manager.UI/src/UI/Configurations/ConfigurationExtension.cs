/*
 * Checks that the admin UI client secret is set, logging an error and throwing ArgumentException
 * when it is null or empty.
 */
using GalviZa.Manager.BusinessLogic.Configuration;
using Microsoft.Extensions.Logging;
using System;

namespace GalviZa.Manager.UI.Configurations
{
    public static class ConfigurationExtension
    {
        public static void VerifyAdminUISecret(this IAdminUIConfiguration configuration, ILogger<Startup> logger)
        {
            // The message is logged before the throw, so the failure is recorded even if the
            // exception is caught and swallowed higher up.
            if (string.IsNullOrEmpty(configuration.AdminUIClientSecret))
            {
                var message = $"'AdminUIClientSecret' configuration value cannot be null or empty";
                logger.LogError(message);
                throw new ArgumentException(message);
            }
        }
    }
}
