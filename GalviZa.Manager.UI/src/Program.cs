/*
 * Starts the admin web host by building the app with settings from configuration, then either runs
 * one command-line maintenance task and exits or serves the admin UI. Flags are tested in a fixed
 * order, so only the first matching task runs.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using GalviZa.Manager.BusinessLogic.Configuration;
using GalviZa.Manager.UI.Extensions.DependencyInjection;
using Microsoft.AspNetCore.Builder;

public class Program
{
    static async Task Main(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);

        builder.Configure(args);

        builder.Services.AddAdminUI(new DuendeAdminUISettings(builder.Configuration), new AdminUIMigrationSettings(builder.Configuration));

        var app = builder.Build();

        // With no arguments, the flag checks are skipped and the app goes straight to serving.
        if (args.Length > 0)
        {
            if (args.Contains("-bootstrap", StringComparer.OrdinalIgnoreCase))
            {
                await app.RunBootstrapper();
                return;
            }
            if (args.Contains("-migrate", StringComparer.OrdinalIgnoreCase))
            {
                app.RunMigrations(args);
                return;
            }
            if (args.Contains("-test", StringComparer.OrdinalIgnoreCase))
            {
                app.RunConnectionCheck(args);
                return;
            }
            if (args.Contains("-schema", StringComparer.OrdinalIgnoreCase))
            {
                app.RunSchemaCheck(args);
                return;
            }
            // This match uses the default comparer, so unlike the flags above it is
            // case-sensitive.
            if (args.Contains("-validatelicense"))
            {
                // The validation result becomes the process exit code.
                Environment.ExitCode = app.RunLicenseKeyValidation(args);
                return;
            }
        }

        // Reached only when no task flag matched; Run blocks until the host shuts down.
        app.UseAdminUI();

        app.Run();
    }
}
