/*
 * Entry point for the console migration tool. Run takes application configuration and Help takes a
 * resource name.
 */
using Microsoft.Extensions.Configuration;
using System.Threading.Tasks;

namespace GalviZa.Manager.Api.MigrationRunner;

public interface IConsoleRunner
{
    void Help(string resource);
    Task Run(IConfiguration config);
}
