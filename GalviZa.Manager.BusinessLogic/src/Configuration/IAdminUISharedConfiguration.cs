/*
 * Read view of the shared Admin UI settings: identity and connection-factory choices, database
 * provider and connection strings, authority and UI URLs, client credentials and scopes, password,
 * username, reference-token and data-protection options, audit culture and read-audit flag, and
 * MCP options. Most members are get-only. AuditRecordsConnectionString, ConsentToStarterMode and
 * McpOptions are init-only. MigrationToExecute is the only member with a public setter.
 * GetCertificateBytes reads a certificate as raw bytes, looked up by name.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using GalviZa.Manager.BusinessLogic.Configuration.Migrations;
using GalviZa.Manager.BusinessLogic.MCP;

namespace GalviZa.Manager.BusinessLogic.Configuration;

public interface IAdminUISharedConfiguration
{
    IdentityType IdentityType { get; }
    DatabaseConnectionFactoryType DatabaseConnectionFactoryType { get; }
    string DbProvider { get; }
    string IdentityConnectionString { get; }
    /// <summary>
    /// Nullable, so readers must handle a missing audit connection string; init-only, so it can be
    /// assigned only while the object is being created.
    /// </summary>
    string? AuditRecordsConnectionString { get; init; }

    /// <summary>
    /// Do not use the application database connection string to protect access to protection keys
    /// </summary>
    [Obsolete(
        "Not used. Moved to database. We cannot remove as it breaks migrations until such time as we move to dapper migrations")]
    string? DataProtectionConnectionString { get; }

    string AuthorityUrl { get; }
    string UIUrl { get; }
    string AdminUIClientId { get; }
    string AdminUIClientSecret { get; }
    string AdminUICustomScopeName { get; }
    string AdminUIProfileCustomScopeName { get; }
    bool RequireHttpsMetadata { get; }
    string LicenseKey { get; }
    bool DisableBootstrap { get; }
    bool ServeUi { get; }
    bool DisableUiHttpsCheck { get; }
    PasswordPolicyOptions PasswordPolicy { get; }
    UsernamePolicyOptions UsernamePolicy { get; }
    public ReferenceTokenOptions ReferenceTokenOptions { get; }
    public DataProtectionOptions DataProtectionOptions { get; }
    public bool ConsentToStarterMode { get; init; }
    CultureInfo AuditRecordsCulture { get; }
    bool AuditReadActions { get; }
    MigrationType MigrationToExecute { get; set; }

    /// <summary>
    /// MCP server options for exposing Audit records as read-only resources.
    /// </summary>
    public AdminUiMcpOptions McpOptions { get; init; }

    byte[] GetCertificateBytes(string certificateName);
}
