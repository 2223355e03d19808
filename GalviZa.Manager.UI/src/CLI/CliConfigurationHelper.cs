/*
 * Gathers environment-variable settings for the command-line tool from a web.config file.
 */
using System.Collections.Generic;
using System.Xml;

namespace GalviZa.Manager.CLI
{
    public static class CliConfigurationHelper
    {
        private static Dictionary<string, string> GetWebConfiguration()
        {
            var appSettings = new Dictionary<string, string>();

            try
            {
                var doc = new XmlDocument();
                // Stops the parser from resolving external resources that the file refers to.
                doc.XmlResolver = null;
                doc.Load(@"web.config");

                var envVars = doc.GetElementsByTagName("environmentVariable");
                foreach (dynamic var in envVars)
                {
                    // The first attribute becomes the key and the second the value. A repeated key
                    // makes Add throw, which ends the loop and keeps the pairs read so far.
                    appSettings.Add(var.Attributes[0].Value, var.Attributes[1].Value);
                }
            }
            catch (Exception)
            {
                System.Console.WriteLine("Error: web.config was not found or could not be read");
            }

            return appSettings;
        }
    }
}
