/*
 * Configures ASP.NET Core data protection from the DataProtectionOptions section: where keys are
 * stored (a directory or one of four EF Core database providers) and how they are encrypted at
 * rest (a certificate from the loader, from the store by thumbprint, or from a file). The nested
 * constant classes hold the configuration key names and the values the switches compare against.
 * Unknown or missing settings only log a warning or error, so startup continues with the
 * framework's default key handling. The two certificate steps are kept in settable static
 * delegates, which lets them be replaced at run time.
 */
using GalviZa.Manager.BusinessLogic.Configuration;
using GalviZa.Manager.UI.ConfigurationExtensions;
using GalviZa.Manager.UI.Hosting;
using GalviZa.Shared;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.EntityFrameworkCore;
using GalviZa.Manager.BusinessLogic.Constants;
using System.Security.Cryptography.X509Certificates;

namespace GalviZa.Manager.Extensions;

public static class DataProtectionBuilderExtensions
{
    /// <summary>
    /// Names of the persistence configuration keys, each equal to its own constant name.
    /// </summary>
    public static class PersistenceConfiguration
    {
        public const string Type = nameof(Type);
        public const string DbProvider = nameof(DbProvider);
        public const string Location = nameof(Location);
    }

    /// <summary>
    /// Values accepted for Persistence.Type; the switch compares them exactly, case included.
    /// </summary>
    public static class PersistenceTypes
    {
        public const string FileSystem = nameof(FileSystem);
        public const string Database = nameof(Database);
    }
    
    public static class ProtectionConfiguration
    {
        public const string Type = nameof(Type);
        
        public static class KeyVaultConfig
        {
            public const string KeyIdentifier = nameof(KeyIdentifier);
        }

        public static class CertificatesConfig
        {
            public const string CertificateType = nameof(CertificateType);

            public const string Location = nameof(Location);
            public const string Password = nameof(Password);
            public const string Thumbprint = nameof(Thumbprint);
        }
    }

    public static class ProtectionTypes
    {
        public const string KeyVault = nameof(KeyVault);
        public const string Certificate = nameof(Certificate);
    }

    /// <summary>
    /// Values accepted for Protection.CertificateType; Thumprint holds the string "Thumbprint".
    /// </summary>
    public static class CertificateTypes
    {
        public const string Thumprint = "Thumbprint";
        public const string File = nameof(File);
    }

    public static IDataProtectionBuilder ConfigurePersistence(
        this IDataProtectionBuilder builder,
        IAdminUIConfiguration configuration,
        IServiceCollection services,
        ILogger logger)
    {
        var persistenceType = configuration.DataProtectionOptions.Persistence.Type;

        // Any Type other than FileSystem or Database, null included, leaves the default key
        // repository and logs a warning.
        switch (persistenceType)
        {
            case PersistenceTypes.FileSystem:
                var filePath = configuration.DataProtectionOptions.Persistence.Location;
                builder.PersistKeysToFileSystem(new DirectoryInfo(filePath));

                break;

            case PersistenceTypes.Database:
                ConfigureDatabasePersistence(builder, configuration, services, logger);
                break; 
            
            default:
                logger.Log(LogLevel.Warning, "No Key Persistence Enable, Keys May Refresh On App Restart");
                break;
        }

        return builder;
    }

    private static void ConfigureDatabasePersistence(IDataProtectionBuilder builder, IAdminUIConfiguration configuration, IServiceCollection services, ILogger logger)
    {
        var dbProvider = configuration.DataProtectionOptions.Persistence.DbProvider;

        switch (dbProvider)
        {
            case "SqlServer":
                // The context is registered in DI because PersistKeysToDbContext resolves it from
                // the service provider when keys are read or written.
                services.AddDbContext<SqlServerDataProtectionKeyDbContext>();
                builder.PersistKeysToDbContext<SqlServerDataProtectionKeyDbContext>();
                break;
            case "Sqlite":
                services.AddDbContext<SqliteDataProtectionKeyDbContext>();
                builder.PersistKeysToDbContext<SqliteDataProtectionKeyDbContext>();
                break;
            case "MySql":
                services.AddDbContext<MySqlDataProtectionKeyDbContext>();
                builder.PersistKeysToDbContext<MySqlDataProtectionKeyDbContext>();
                break;
            case "PostgreSql":
                services.AddDbContext<PostgreSqlDataProtectionKeyDbContext>();
                builder.PersistKeysToDbContext<PostgreSqlDataProtectionKeyDbContext>();
                break;
            // An unrecognised provider registers no repository, so keys stay in the default
            // location; the error log is the only signal.
            default:
                logger.Log(LogLevel.Error, $"Unsupported DbProvider: {dbProvider}");
                break;
        }
    }

    public static IDataProtectionBuilder ConfigureProtection(
        this IDataProtectionBuilder builder,
        IAdminUIConfiguration configuration,
        ILogger logger,
        ICertificateLoader certificateLoader)
    {

        void ProtectionNotConfigured()
        {
            logger.LogWarning("Protection Not Configured - Please Make Sure You Have Database Level Encryption Turned On");
        }

        var protectionType =configuration.DataProtectionOptions.Protection.Type;

        switch (protectionType)
        {
            case ProtectionTypes.KeyVault:
                var keyIdentifier = configuration.DataProtectionOptions.Protection.KeyIdentifier;
                // A blank key identifier is handled like no protection at all: a warning and
                // unencrypted keys.
                if (string.IsNullOrWhiteSpace(keyIdentifier))
                {
                    ProtectionNotConfigured();
                    break;
                }
                // Keys are encrypted with whatever certificate the loader returns for this
                // identifier.
                builder.ProtectKeysWithCertificate(certificateLoader.Load(keyIdentifier));
                break;
            case ProtectionTypes.Certificate:
                ConfigureCertificateProtection(builder, configuration, logger);
                break;
            default:
                ProtectionNotConfigured();
                break;
        }

        return builder;   
    }

    private static void ConfigureCertificateProtection(IDataProtectionBuilder builder, IAdminUIConfiguration configuration, ILogger logger)
    {
        // A null DataProtectionOptions makes the type null, which falls to the warning branch.
        var certificateType = configuration.DataProtectionOptions?.Protection.CertificateType;

        switch (certificateType)
        {
            case CertificateTypes.Thumprint:

                ProtectKeysWithCertificateThumbprint(builder, configuration.DataProtectionOptions.Protection.Thumbprint);
                break;

            case CertificateTypes.File:
                var filePath = configuration.DataProtectionOptions.Protection.Location;
                var password = configuration.DataProtectionOptions.Protection.Password;

                ProtectKeysWithCertificateFile(builder, filePath, password);
                break;

            default:
                logger.LogWarning("Protection Not Configured - Please Make Sure You Have Database Level Encryption Turned On");
                break;
        }
    }

    /// <summary>
    /// Default looks the certificate up by thumbprint in the certificate store; the property can be
    /// reassigned to change this step.
    /// </summary>
    public static Action<IDataProtectionBuilder, string> ProtectKeysWithCertificateThumbprint { get; set; } = 
        (IDataProtectionBuilder builder, string thumbprint) => builder.ProtectKeysWithCertificate(thumbprint);

    public static Action<IDataProtectionBuilder, string, string> ProtectKeysWithCertificateFile { get; set; } =
        (IDataProtectionBuilder builder, string certLocation, string password) =>
        {
            // A null password becomes an empty string; the key storage flags come from
            // AdminUiKeyStorageFlags.
            var cert = new X509Certificate2(certLocation, password ?? string.Empty, AdminUiKeyStorageFlags.GetX509KeyStorage());
            builder.ProtectKeysWithCertificate(cert);
        };


}
