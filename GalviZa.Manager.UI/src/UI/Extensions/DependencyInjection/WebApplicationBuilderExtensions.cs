/*
 * Wires up startup for the web host: one entry method extends WebApplicationBuilder and calls
 * private overloads in turn for configuration, services, logging providers and the host's Serilog
 * setup. Configuration must come first, because the AzureAppServiceLogging flag is read from the
 * finished configuration and then passed to the service and logging steps. Configuration adds
 * web.config environment variables and then command-line switches. Outside Development, Serilog is
 * driven by configuration values read in ConfigureLoggingFromEnv, which in Azure mode also writes
 * size-rolled log files.
 */
using IdentityModel;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging.AzureAppServices;
using Serilog;
using Serilog.Events;
using System.Xml;

// ReSharper disable once CheckNamespace
namespace GalviZa.Manager.UI.Extensions.DependencyInjection;

internal static class WebApplicationBuilderExtensions
{
    internal static WebApplicationBuilder Configure(this WebApplicationBuilder builder, string[] args)
    {
        builder.Configuration.Configure(args);

        // Defaults to false when the key is absent, in which case neither the Azure file logger
        // options nor the Azure diagnostics provider are added.
        var isAzureAppServiceLogging = builder.Configuration.GetValue<bool>("AzureAppServiceLogging", false);
        builder.Services.Configure(isAzureAppServiceLogging);
        builder.Logging.Configure(isAzureAppServiceLogging);
        builder.Host.Configure();

        return builder;
    }

    private static ConfigurationManager Configure(this ConfigurationManager manager, string[] args)
    {
        // This is read before the in-memory and command-line sources below are added, so a
        // KeyVault value set only in web.config or on the command line does not trigger it.
        if (manager["DataProtection:Protection:Type"] == "KeyVault")
        {
            manager.TryAddAzureKeyVault();
        }

        // Maps short CLI switches to configuration keys; two pairs share a key ("-test" with
        // "-connectionString", and "-migrate" with "-schema"), so either switch of a pair sets the
        // same setting.
        var switchMappings = new Dictionary<string, string?>
        {
            { "-test", "MigrationConnectionString" },
            { "-migrate", "MigrationToRun" },
            { "-dbProvider", "MigrationDbProvider" },
            { "-connectionString", "MigrationConnectionString" },
            { "-schema", "MigrationToRun" },
            { "-takeControl", "TakeControlOfMigrations" },
            { "-validatelicense", "LicenseKey" },
            { "-timeout", "TimeOutLengthInSeconds" }
        };

        // Later sources win, so a command-line value overrides the same key coming from
        // web.config.
        manager.AddInMemoryCollection(GetWebConfiguration())
            .AddCommandLine(args, switchMappings);

        return manager;
    }

    private static IServiceCollection Configure(this IServiceCollection serviceCollection, bool isAzureAppServiceLogging)
    {
        if (isAzureAppServiceLogging)
        {
            // Uses the AdminUI file name prefix, caps each Azure log file at 500000 bytes and
            // keeps five files.
            serviceCollection.Configure<AzureFileLoggerOptions>(options =>
            {
                options.FileName = "AdminUI";
                options.FileSizeLimit = 500000;
                options.RetainedFileCountLimit = 5;
            });
        }

        return serviceCollection;
    }

    private static ILoggingBuilder Configure(this ILoggingBuilder builder, bool isAzureAppServiceLogging)
    {
        if (isAzureAppServiceLogging)
        {
            builder.AddAzureWebAppDiagnostics();
        }

        return builder;
    }

    private static ConfigureHostBuilder Configure(this ConfigureHostBuilder builder)
    {
        // The first false lets the configured logger also become the static Log.Logger; the second
        // stops events from also being passed to other registered logging providers.
        builder.UseSerilog((context, configuration) =>
        {
            // Development ignores the logging settings and writes Information and above to the
            // console only.
            if (context.HostingEnvironment.IsDevelopment())
            {
                configuration.Enrich.FromLogContext()
                    .MinimumLevel.Information()
                    .WriteTo.Console(outputTemplate: "[{Timestamp:dd-MM-yyyy HH:mm:ss} {Level}] {Message}{NewLine}{Exception}");
            }
            else
            {
                context.Configuration.ConfigureLoggingFromEnv(configuration);
            }
        }, false, false);

        return builder;
    }

    /// <summary>
    /// Reads web.config relative to the current working directory. Any failure, including a missing
    /// file, is caught and reported on the console, and the entries added before the failure are
    /// returned, possibly none.
    /// </summary>
    private static Dictionary<string, string?> GetWebConfiguration()
    {
        var configurationDictionary = new Dictionary<string, string?>();

        try
        {
            var webConfig = new XmlDocument();
            webConfig.Load("web.config");

            foreach (dynamic? envVariable in webConfig.GetElementsByTagName("environmentVariable"))
            {
                // Takes the first attribute as the key and the second as the value, so attribute
                // order matters: name="A" value="1" yields A=1. A repeated key or an element with
                // fewer than two attributes fails into the catch below.
                configurationDictionary.Add(envVariable.Attributes[0].Value, envVariable.Attributes[1].Value);
            }
        }
        catch (Exception)
        {
            Console.WriteLine("Error: web.config was not found or could not be read");
        }

        return configurationDictionary;
    }

    /// <summary>
    /// Configures application logging from environment variables.
    /// </summary>
    /// <param name="appConfiguration">The application configuration, containing environment variables.</param>
    /// <param name="loggerConfiguration">The logger configuration to set files and log levels.</param>
    private static void ConfigureLoggingFromEnv(this IConfiguration appConfiguration, LoggerConfiguration loggerConfiguration)
    {
        // The level names fall back to WARNING, and the template falls back to the one used in
        // Development, when the keys are missing.
        var logLevel = appConfiguration.GetValue("LoggingMinimumLevel", "WARNING");
        var loggingTemplate = appConfiguration.GetValue("LoggingOutputTemplate", "[{Timestamp:dd-MM-yyyy HH:mm:ss} {Level}] {Message}{NewLine}{Exception}");
        var efLogLevel = appConfiguration.GetValue("EFLoggingMinimumLevel", "WARNING");
        var isAzureAppServiceLogging = appConfiguration.GetValue("AzureAppServiceLogging", false);

        // Both branches apply the general minimum level plus a separate minimum for EF Core's
        // database command category; Azure mode adds a file sink alongside the console.
        if (isAzureAppServiceLogging)
        {
            loggerConfiguration.MinimumLevel.Is(ConvertToSeriLogLevel(logLevel))
                .MinimumLevel.Override("Microsoft.EntityFrameworkCore.Database.Command", ConvertToSeriLogLevel(efLogLevel))
                .WriteTo.Console(outputTemplate: loggingTemplate)
                .WriteTo.File(
                    path: $"D:\\home\\LogFiles\\Application\\AdminAPI{DateTime.Now:yyyyMMdd}.txt",
                    restrictedToMinimumLevel: Serilog.Events.LogEventLevel.Verbose,
                    outputTemplate: loggingTemplate,
                    fileSizeLimitBytes: 500000,
                    shared: true,
                    flushToDiskInterval: TimeSpan.FromSeconds(1),
                    rollingInterval: RollingInterval.Infinite,
                    rollOnFileSizeLimit: true,
                    retainedFileCountLimit: 31);
        }
        else
        {
            loggerConfiguration.MinimumLevel.Is(ConvertToSeriLogLevel(logLevel))
                .MinimumLevel.Override("Microsoft.EntityFrameworkCore.Database.Command", ConvertToSeriLogLevel(efLogLevel))
                .WriteTo.Console(outputTemplate: loggingTemplate);
        }
    }

    private static LogEventLevel ConvertToSeriLogLevel(string logLevel)
    {
        // Matching ignores case because the input is upper-cased: "warn" maps to Warning,
        // "Critical" maps to Fatal, and any unlisted name such as "trace" falls through to Debug.
        return logLevel.ToUpperInvariant() switch
        {
            "DBG" or "DEBUG" => Serilog.Events.LogEventLevel.Debug,
            "INFORMATION" or "INFO" => Serilog.Events.LogEventLevel.Information,
            "WARN" or "WARNING" => Serilog.Events.LogEventLevel.Warning,
            "ERR" or "ERROR" => Serilog.Events.LogEventLevel.Error,
            "CRITICAL" => Serilog.Events.LogEventLevel.Fatal,
            "VERBOSE" => Serilog.Events.LogEventLevel.Verbose,
            _ => Serilog.Events.LogEventLevel.Debug
        };
    }
}
