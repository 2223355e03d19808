/*
 * Console runner contract: show help for a resource, or run with configuration.
 */
using GalviZa.Manager.BusinessLogic.Configuration;

namespace GalviZa.Manager.MigrationRunner
{
    public interface IConsoleRunner
    {
        void Help(string resource);
        void Run(IAdminUIConfiguration config);
    }
}
