/*
 * Mutable counterpart of IAdminUISharedConfiguration: every property has a public getter and
 * setter, so values can be filled in after construction. It carries the same settings except
 * MigrationToExecute, which only the configuration interface declares. It also offers
 * GetCertificateBytes, which reads a certificate as bytes by name.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using GalviZa.Manager.BusinessLogic.MCP;

namespace GalviZa.Manager.BusinessLogic.Configuration;

public interface IAdminUISharedSettings
{
    IdentityType IdentityType { get; set; }
    DatabaseConnectionFactoryType DatabaseConnectionFactoryType { get; set; }
    string DbProvider { get; set; }
    string IdentityConnectionString { get; set; }
    /// <summary>
    /// Typed as a nullable string, so an unset audit connection string is a valid state that
    /// callers must handle.
    /// </summary>
    string? AuditRecordsConnectionString { get; set; }

    /// <summary>
    /// Do not use the application database connection string to protect access to protection keys
    /// </summary>
    [Obsolete(
        "Not used. Moved to database. We cannot remove as it breaks migrations until such time as we move to dapper migrations")]
    string? DataProtectionConnectionString { get; set; }

    string AuthorityUrl { get; set; }
    string UIUrl { get; set; }
    string AdminUIClientId { get; set; }
    string AdminUIClientSecret { get; set; }
    string AdminUICustomScopeName { get; set; }
    string AdminUIProfileCustomScopeName { get; set; }
    bool RequireHttpsMetadata { get; set; }
    string LicenseKey { get; set; }
    bool DisableBootstrap { get; set; }
    bool ServeUi { get; set; }
    bool DisableUiHttpsCheck { get; set; }
    /// <summary>
    /// Password and username rules are held as option objects, so assigning either property
    /// replaces the whole policy at once.
    /// </summary>
    PasswordPolicyOptions PasswordPolicy { get; set; }
    UsernamePolicyOptions UsernamePolicy { get; set; }
    public ReferenceTokenOptions ReferenceTokenOptions { get; set; }
    public DataProtectionOptions DataProtectionOptions { get; set; }
    public bool ConsentToStarterMode { get; set; }
    CultureInfo AuditRecordsCulture { get; set; }
    bool AuditReadActions { get; set; }
    byte[] GetCertificateBytes(string certificateName);

    /// <summary>
    /// MCP server options for exposing Audit records as read-only resources.
    /// </summary>
    public AdminUiMcpOptions McpOptions { get; set; }
}
