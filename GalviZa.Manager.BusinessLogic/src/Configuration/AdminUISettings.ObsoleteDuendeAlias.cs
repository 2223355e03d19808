/*
 * Keeps the old AdminUISettings name compiling as an alias of DuendeAdminUISettings; any use
 * raises an obsolete warning.
 */
using Microsoft.Extensions.Configuration;
using System;

namespace GalviZa.Manager.BusinessLogic.Configuration
{
    [Obsolete("Use DuendeAdminUISettings instead")]
    public class AdminUISettings : DuendeAdminUISettings
    {
        public AdminUISettings() : base()
        {
        }
        /// <summary>
        /// Passes the configuration to the base constructor unchanged.
        /// </summary>
        public AdminUISettings(IConfiguration configuration) : base(configuration)
        {
        }
    }
}
