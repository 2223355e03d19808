using System;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;

namespace GalviZa.Manager.Api.MigrationRunner
{
    /// <summary>
    /// Base for console commands; Help prints an embedded text resource to standard output.
    /// </summary>
    public abstract class ConsoleRunner : IConsoleRunner
    {
        public abstract Task Run(IConfiguration config);

        public void Help(string resource)
        {
            var assembly = Assembly.GetExecutingAssembly();
            // The resource name must be the full manifest name, as in
            // "GalviZa.Manager.Api.Resources.testConnectionStringHelp.txt"; an unknown
            // name gives a null stream, and StreamReader throws on it.
            using (var stream = assembly.GetManifestResourceStream(resource))
            using (var reader = new StreamReader(stream))
            {
                var result = reader.ReadToEnd();
                Console.WriteLine(result);
            } 
        }
    }
}
