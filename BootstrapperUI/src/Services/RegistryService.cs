/*
 * Reads install-related settings from two places: the program path from the 64-bit local machine
 * registry view, and a named ASP.NET Core environment variable from a web.config file. The two
 * types are independent and share no state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace BootstrapperUI.Services
{
    using Microsoft.Win32;
    using System;

    public class RegistryService : IRegistryService
    {
        public string GetInstallDirectory()
        {
            // Opening the 64-bit view explicitly lets a 32-bit bootstrapper process see the native
            // key instead of the WOW6432Node redirection.
            using (var localKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            {
                using (var key = localKey.OpenSubKey(@"SOFTWARE\RenviRex\AdminUI"))
                {
                    return (string)key.GetValue("ProgramPath");
                }
            }
        }
    }

    public static class WebConfigReader
    {
        public static string ReadSetting(string path, string setting)
        {
            // Each ?. step turns a missing configuration section into a null list instead of an
            // exception.
            var environmentVariables = XDocument.Load(path)
                .Element("configuration")
                ?.Element("system.webServer")
                ?.Element("aspNetCore")
                ?.Element("environmentVariables")
                ?.Elements("environmentVariable")
                .ToList();

            return ReadEnvironmentVaribles("DatabaseProviderSelection", setting, environmentVariables);
        }

        private static string ReadEnvironmentVaribles(string sessionVarableName, string configNameAttribute, List<XElement> environmentVariables)
        {
            // The first element whose name attribute equals the setting wins. A missing section,
            // no match or a missing value attribute all give an empty string, never null.
            var element = environmentVariables?.FirstOrDefault(x => x.Attribute("name")?.Value == configNameAttribute);

            if (element != null)
            {
                return element.Attribute("value")?.Value ?? string.Empty;
            }

            return string.Empty;
        }
    }
}
