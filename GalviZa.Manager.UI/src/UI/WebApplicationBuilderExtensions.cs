/*
 * Sets up a web host's configuration sources, logging services and Serilog through one entry
 * point, Configure on WebApplicationBuilder. It runs its private overloads in a fixed order:
 * configuration sources first, then the Azure file logger options and diagnostics provider, then
 * Serilog. Azure file logging is added only when the AzureAppServiceLogging setting is true.
 * Serilog writes to the console in Development and otherwise takes its level, template and file
 * sink from configuration. A separate extension, run against the built service provider, calls a
 * native GSS initialisation only on Linux in Production with the SQL Server provider.
 */
using System.Runtime.InteropServices;
using GalviZa.Manager.BusinessLogic.Configuration;
using GalviZa.Manager.UI.Extensions;
using Microsoft.Extensions.Logging.AzureAppServices;
using Serilog;
using Serilog.Events;

namespace GalviZa.Manager.UI;

internal static class WebApplicationBuilderExtensions
{
    internal static WebApplicationBuilder Configure(this WebApplicationBuilder builder, string[] args)
    {
        // Sources are added first so that the AzureAppServiceLogging value read next already sees
        // web.config and command-line values.
        builder.Configuration.Configure(args);

        // A missing key yields false, so Azure file logging is off unless the setting is given.
        var isAzureAppServiceLogging = builder.Configuration.GetValue("AzureAppServiceLogging", false);
            
        builder.Services.Configure(isAzureAppServiceLogging);
        
        builder.Logging.Configure(isAzureAppServiceLogging);
        
        builder.Host.Configure();

        return builder;
    }

    private static ConfigurationManager Configure(this ConfigurationManager manager, string[] args)
    {
        var dataProtection = manager["DataProtection:Protection:Type"];

        // The comparison is exact and case-sensitive, and a missing key gives null, so Key Vault
        // is added only for the literal value "KeyVault".
        if (dataProtection == "KeyVault")
        {
            manager.TryAddAzureKeyVault();
        }

        // command line arg => app setting name
        var switchMappings = new Dictionary<string, string>()
        {
            // Migration parameter support
            { "-test", "MigrationConnectionString"},
            { "-migrate", "MigrationToRun"},
            { "-dbProvider", "MigrationDbProvider"},
            { "-connectionString", "MigrationConnectionString"},
            { "-schema", "MigrationToRun"},
            
            // Burn down
            { "-takeControl", "TakeControlOfMigrations"},

            // Licensing
            { "-validatelicense", "LicenseKey"},
            { "-timeout", "TimeOutLengthInSeconds"}
        };

        
        // The command line is added after the web.config collection, so a switch such as -migrate
        // overrides a web.config entry named MigrationToRun.
        manager.AddInMemoryCollection(GetWebConfiguration())
                .AddCommandLine(args, switchMappings);

        return manager;
    }

    private static IServiceCollection Configure(this IServiceCollection serviceCollection, bool isAzureAppServiceLogging)
    {

        if (isAzureAppServiceLogging)
        {
            serviceCollection.Configure<AzureFileLoggerOptions>(options =>
            {
                options.FileName = "AdminUI";
                // 500 * 1000 is 500,000 bytes per file, and with five files retained this caps
                // these logs at about 2.5 MB.
                options.FileSizeLimit = 500 * 1000;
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
        // The callback runs when the host is built, so it sees the host's final environment and
        // configuration.
        var configurationBuilder = builder.UseSerilog((context, configuration) =>
        {
            if (context.HostingEnvironment.IsDevelopment())
            {
                // In Development the minimum level is fixed at Information; the console sink's
                // Verbose limit passes everything that minimum lets through.
                configuration.Enrich.FromLogContext()
                                        .MinimumLevel.Information()
                                        .WriteTo.Console(LogEventLevel.Verbose, "[{Timestamp:dd-MM-yyyy HH:mm:ss} {Level}] {Message}{NewLine}{Exception}");
            }
            else
            {
                context.Configuration.ConfigureLoggingFromEnv(configuration);
            }
        });

        return builder;
    }
        
    /// <summary>
    /// GetService returns null rather than throwing when a service is absent; a null configuration
    /// fails the check below and returns early.
    /// </summary>
    internal static void AddNetSecurityNativeFix(this IServiceProvider serviceProvider)
    {
        var logger = serviceProvider.GetService<ILogger<Program>>();
        var adminConfig = serviceProvider.GetService<IAdminUIConfiguration>();

        // This reads the process variable directly, so when it is unset isProduction is false and
        // the native call is skipped.
        var isProduction = Environment.GetEnvironmentVariable("ASPNETCORE_ENVIRONMENT") == Environments.Production;
            
        // All three conditions must hold; for example, Linux with SqlServer in Staging returns
        // here.
        if (!(RuntimeInformation.IsOSPlatform(OSPlatform.Linux) && adminConfig?.DbProvider == "SqlServer" && isProduction))
        {
            // This line only applies to Sql Server connections in Production mode

            return;
        }

        // A result of 0 is logged as initialised, and any other value is logged together with its
        // code.
        int gssResult = NetSecurityNative_EnsureGssInitialized();
                
        logger?.LogInformation(gssResult == 0 ? $"{nameof(Program)}::{nameof(AddNetSecurityNativeFix)} GSS Initialised" : $"{nameof(Program)}::{nameof(AddNetSecurityNativeFix)} GSS Not Initialised with result: {gssResult}. Ignore this message if you are not using Kerboros");
    }

    private static Dictionary<string, string> GetWebConfiguration()
    {
        var webConfigSettings = new Dictionary<string, string>();
        try
        {
            var doc = new System.Xml.XmlDocument();
            doc.Load("web.config");

            // For each environmentVariable element, the first attribute becomes the key and the
            // second the value, so attribute order matters.
            var list = doc.GetElementsByTagName("environmentVariable");

            foreach (dynamic item in list)
                webConfigSettings.Add(item.Attributes[0].Value, item.Attributes[1].Value);
        }
        catch (Exception)
        {
            // A missing file, a parse error or a duplicate key that makes Add throw all land here,
            // and entries added before the failure are kept.
            Console.WriteLine("Error: web.config was not found or could not be read");
        }
        return webConfigSettings;
    }

    /// <summary>
    /// The search for the native library is limited to user directories.
    /// </summary>
    [DllImport("System.Net.Security.Native", EntryPoint = "NetSecurityNative_EnsureGssInitialized"), DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    private static extern int NetSecurityNative_EnsureGssInitialized();

    private static void ConfigureLoggingFromEnv(this IConfiguration appConfiguration, LoggerConfiguration loggerConfiguration)
    {
        // this can be any value from Information, Debug, Warning, Error
        string logLevel = appConfiguration.GetValue("LoggingMinimumLevel", "WARNING");

        // Both the level and the template fall back to defaults when unset, and the same template
        // is then used for the console and file sinks.
        string loggingTemplate = appConfiguration.GetValue("LoggingOutputTemplate", "[{Timestamp:dd-MM-yyyy HH:mm:ss} {Level}] {Message}{NewLine}{Exception}");

        string efCommandLoggingLevel = appConfiguration.GetValue("EFLoggingMinimumLevel", "WARNING");

        var isAzureAppServiceLogging = appConfiguration.GetValue("AzureAppServiceLogging", false);

        if (isAzureAppServiceLogging)
        {
            loggerConfiguration
            .MinimumLevel.Is(ConvertToSeriLogLevel(logLevel))
            .MinimumLevel.Override(
                "Microsoft.EntityFrameworkCore.Database.Command",
                ConvertToSeriLogLevel(efCommandLoggingLevel))
            .WriteTo.Console(LogEventLevel.Verbose, loggingTemplate)
            .WriteTo.File(
                $@"D:\home\LogFiles\Application\AdminAPI{DateTime.Now:yyyyMMdd}.txt",
                LogEventLevel.Verbose,
                loggingTemplate,
                fileSizeLimitBytes: 500_000,
                rollOnFileSizeLimit: true,
                shared: true,
                flushToDiskInterval: TimeSpan.FromSeconds(1),
                retainedFileCountLimit: 31);
        }
        else
        {
            loggerConfiguration
            .MinimumLevel.Is(ConvertToSeriLogLevel(logLevel))
            .MinimumLevel.Override(
                "Microsoft.EntityFrameworkCore.Database.Command",
                ConvertToSeriLogLevel(efCommandLoggingLevel))
            .WriteTo.Console(LogEventLevel.Verbose, loggingTemplate);
        }

    }

    private static LogEventLevel ConvertToSeriLogLevel(string logLevel)
    {
        // Upper-casing makes matching case-insensitive, so "warning" maps to Warning. CRITICAL
        // maps to Fatal, and any unlisted value such as "TRACE" falls to Debug.
        switch (logLevel.ToUpperInvariant())
        {
            case "DBG":
            case "DEBUG":
                return LogEventLevel.Debug;
            case "INFORMATION":
            case "INFO":
                return LogEventLevel.Information;
            case "WARN":
            case "WARNING":
                return LogEventLevel.Warning;
            case "ERR":
            case "ERROR":
                return LogEventLevel.Error;
            case "CRITICAL":
                return LogEventLevel.Fatal;
            case "VERBOSE":
                return LogEventLevel.Verbose;
            default:
                return LogEventLevel.Debug;
        }


    }

}
