using System;
using System.Linq;
using System.Threading.Tasks;
using GalviZa.Manager.BusinessLogic.Configuration;
using GalviZa.Manager.UI.Extensions.DependencyInjection;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;

namespace GalviZa.Manager.UI
{
    public class Program
    {
        public static async Task Main(string[] args)
        {
            // Command-line switches are checked in order and only the first match runs. With no
            // recognised switch the web app starts.
            var builder = WebApplication.CreateBuilder(args);

            // we need access to this configuration before we actually build the application so we can check whether migrations needs to be carried out
            // this also allows the auth databases that require it to be initalised
            builder.Configure(args);
            
            // have to pass in a temp adminUISettings because we dont know if the main database (the one with the adminUI settings in it) is available yet
            builder.Services.AddAdminUI(new DuendeAdminUISettings(builder.Configuration), new AdminUIMigrationSettings(builder.Configuration));

            var app = builder.Build();

            // Runs after Build because it needs the built service provider.
            app.Services.AddNetSecurityNativeFix();

            // Intercepting -bootstrap if set - we will only work with the manager database and can ignore needing to connect to all the auth possibilities
            if(args.Length > 0)
            {
                // bootstrap will setup the manager database appropriatlely based on configuration
                if (args.Contains("-bootstrap", StringComparer.OrdinalIgnoreCase))
                {
                    // when bootstrapping we only care that the manager database has been setup correctly and the administrative user information is also setup.
                    // Thats the only database initialised in this mode. Intentionally do not catch any exceptions here. We want, as a matter of importance, for
                    // the failure to be signalled to the host process launching this.
                    await app.RunBootstrapper();

                    return;
                }

                // migrate will setup all databases for all usages required by the application configuration
                if (args.Contains("-migrate", StringComparer.OrdinalIgnoreCase))
                {
                    // here we only try to initialise whichever of the auth database are configured. Intentionally do not catch any exceptions here. We want, as a matter of importance, for
                    // the failure to be signalled to the host process launching this.
                    app.RunMigrations(args);

                    return;
                }

                // test will test the connectivity of all configured database
                if (args.Contains("-test", StringComparer.OrdinalIgnoreCase))
                {
                    // here we only try to initialise whichever of the auth database are configured. Intentionally do not catch any exceptions here. We want, as a matter of importance, for
                    // the failure to be signalled to the host process launching this.
                    app.RunConnectionCheck(args);

                    return;
                }

                if (args.Contains("-schema", StringComparer.OrdinalIgnoreCase))
                {
                    // here we only try to initialise whichever of the auth database are configured. Intentionally do not catch any exceptions here. We want, as a matter of importance, for
                    // the failure to be signalled to the host process launching this.
                    app.RunSchemaCheck(args);
                    
                    return;
                }

                // Unlike the other switches, this one is matched case-sensitively, so
                // "-ValidateLicense" falls through and starts the web app.
                if (args.Contains("-validatelicense"))
                {
                    // The validation result becomes the process exit code for the calling script.
                    Environment.ExitCode = app.RunLicenseKeyValidation(args);

                    return;
                }
            }

            app.UseAdminUI();
            app.Run();
        }
    }
}
