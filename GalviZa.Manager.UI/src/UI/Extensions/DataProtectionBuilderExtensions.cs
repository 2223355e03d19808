/*
 * Configures ASP.NET Core data protection from two configuration sections: where the key ring is
 * stored and how keys are encrypted at rest. ConfigurePersistence either writes keys to a
 * directory or registers a database context for the chosen provider and stores keys through it.
 * ConfigureProtection wraps keys with a certificate from a loader, a store thumbprint or a file.
 * Both return the builder for chaining, and unrecognised or missing settings log a message rather
 * than throw. Values are matched exactly, so letter case matters.
 */
using System;
using System.IO;
using GalviZa.Shared;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
namespace GalviZa.Manager.UI.Extensions
{
    public static class DataProtectionBuilderExtensions
    {
        /// <summary>
        /// Key names are read relative to the section passed in, not as full configuration paths.
        /// </summary>
        public static class PersistenceConfiguration
        {
            public const string Type = "Type";
            public const string DbProvider = "DbProvider";
            public const string Location = "Location";
        }

        public static class PersistenceTypes
        {
            public const string FileSystem = "FileSystem";
            public const string Database = "Database";
        }

        public static class ProtectionConfiguration
        {
            public const string Type = "Type";

            public static class CertificatesConfig
            {
                public const string CertificateType = "CertificateType";
                public const string Location = "Location";
                public const string Password = "Password";
                public const string Thumbprint = "Thumbprint";
            }

            public static class KeyVaultConfig
            {
                public const string KeyIdentifier = "KeyIdentifier";
            }
        }

        public static class ProtectionTypes
        {
            public const string KeyVault = "KeyVault";
            public const string Certificate = "Certificate";
        }

        public static class CertificateTypes
        {
            public const string Thumprint = "Thumbprint";
            public const string File = "File";
        }

        /// <summary>
        /// For example, Type "FileSystem" with Location "/keys" writes the key ring to that
        /// directory; with no Type nothing is configured here and only a warning is logged.
        /// </summary>
        public static IDataProtectionBuilder ConfigurePersistence(this IDataProtectionBuilder builder, IConfigurationSection persistenceConfigurationSection, IServiceCollection services, ILogger logger)
        {
            var persistanceType = persistenceConfigurationSection.GetValue<string>(PersistenceConfiguration.Type);
            switch (persistanceType)
            {
                case PersistenceTypes.FileSystem:
                    var location = persistenceConfigurationSection.GetValue<string>(PersistenceConfiguration.Location);
                    // A missing Location makes the DirectoryInfo constructor throw.
                    builder.PersistKeysToFileSystem(new DirectoryInfo(location));
                    break;
                case PersistenceTypes.Database:
                    ConfigureDatabasePersistence(builder, persistenceConfigurationSection, services, logger);
                    break;
                default:
                    logger.LogWarning($"No Key Persistence Enable, Keys May Refresh On App Restart");
                    break;
            }

            return builder;
        }

        /// <summary>
        /// Both registers the provider's context in the service collection and points the key ring
        /// at the same context type; an unknown or missing DbProvider only logs an error and leaves
        /// keys unpersisted by this code.
        /// </summary>
        private static void ConfigureDatabasePersistence(IDataProtectionBuilder builder, IConfigurationSection persistenceConfigurationSection, IServiceCollection services, ILogger logger)
        {
            var provider = persistenceConfigurationSection.GetValue<string>(PersistenceConfiguration.DbProvider);

            switch (provider)
            {
                case "SqlServer":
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
                default:
                    logger.LogError($"Unsupported DbProvider: {provider}");
                    break;
            }
        }

        /// <summary>
        /// The certificate loader is used only for the KeyVault protection type.
        /// </summary>
        public static IDataProtectionBuilder ConfigureProtection(this IDataProtectionBuilder builder, IConfigurationSection protectionConfigurationSection, ILogger logger, GalviZa.Manager.UI.ConfigurationExtensions.ICertificateLoader certificateLoader)
        {
            var protectionType = protectionConfigurationSection.GetValue<string>(ProtectionConfiguration.Type);
            switch (protectionType)
            {
                case ProtectionTypes.KeyVault:
                    // Passes the KeyIdentifier value to the loader and protects keys with the
                    // certificate it returns.
                    builder.ProtectKeysWithCertificate(certificateLoader.Load(protectionConfigurationSection.GetValue<string>("KeyIdentifier")));
                    break;
                case ProtectionTypes.Certificate:
                    ConfigureCertificateProtection(builder, protectionConfigurationSection);
                    break;
                default:
                    logger.LogWarning("Protection Not Configured - Please Make Sure You Have Database Level Encryption Turned On");
                    break;
            }

            return builder;
        }

        /// <summary>
        /// Chooses between a store thumbprint and a certificate file; any other or missing
        /// CertificateType returns without configuring protection or logging anything.
        /// </summary>
        private static void ConfigureCertificateProtection(IDataProtectionBuilder builder, IConfigurationSection protectionConfigurationSection)
        {
            var certificateType = protectionConfigurationSection.GetValue<string>(ProtectionConfiguration.CertificatesConfig.CertificateType);
            switch (certificateType)
            {
                case CertificateTypes.Thumprint:
                    ProtectKeysWithCertificateThumbprint(builder, protectionConfigurationSection.GetValue<string>(ProtectionConfiguration.CertificatesConfig.Thumbprint));
                    break;
                case CertificateTypes.File:
                    var certLocation = protectionConfigurationSection.GetValue<string>(ProtectionConfiguration.CertificatesConfig.Location);
                    var password = protectionConfigurationSection.GetValue<string>(ProtectionConfiguration.CertificatesConfig.Password);
                    ProtectKeysWithCertificateFile(builder, certLocation, password);
                    break;
            }
        }
        
        /// <summary>
        /// Settable static delegates: assigning a new action changes what every later
        /// ConfigureCertificateProtection call does.
        /// </summary>
        public static Action<IDataProtectionBuilder, string> ProtectKeysWithCertificateThumbprint { get; set; } = (builder, thumbprint) =>
        {
            builder.ProtectKeysWithCertificate(thumbprint);
        };
        
        public static Action<IDataProtectionBuilder, string, string> ProtectKeysWithCertificateFile { get; set; }  = (builder, certLocation, password) =>
        {
            // The file is opened with its password, or an empty one when none is set;
            // EphemeralKeySet keeps the private key in memory instead of persisting it to a key
            // store, and Exportable allows the key to be exported.
            var cert = new System.Security.Cryptography.X509Certificates.X509Certificate2(certLocation, password ?? string.Empty, System.Security.Cryptography.X509Certificates.X509KeyStorageFlags.Exportable | System.Security.Cryptography.X509Certificates.X509KeyStorageFlags.EphemeralKeySet);
            builder.ProtectKeysWithCertificate(cert);
        };
    }
}
