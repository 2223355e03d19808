/*
 * Supplies the resource name of the migration help text for the command line.
 */
using GalviZa.Manager.UI.CLI;

namespace GalviZa.Manager.UI.IdentityServer.CLI
{
    public class DuendeCliHelperPath : ICliHelperPath
    {
        public string Path { get; } = "GalviZa.Manager.UI.IdentityServer.Resources.migrateHelp.txt";
    }
}
