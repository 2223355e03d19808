using System;
using System.Globalization;

namespace GalviZa.Manager.BusinessLogic.Configuration
{
    /// <summary>
    /// Interface providing access to the configuration of GalviZa
    /// </summary>
    public interface IDuendeSpecificSettings
    {
        /// <summary>
        /// IdentityServer ConnectionString
        /// </summary>
        string IdentityServerConnectionString { get; }
        /// <summary>
        /// Duende IdentityServer operational store connection string
        /// </summary>
        string OperationalConnectionString { get; }
        /// <summary>
        /// OperationalStore schema name.
        /// </summary>
        string OperationalStoreSchemaName { get; }
        /// <summary>
        /// ConfigurationDbContext schema name.
        /// </summary>
        string ConfigurationStoreSchemaName { get; }
        /// <summary>
        /// If IdentityDbContext and ConfigurationDbContext are in different database, you need to set this value to OperationalStore schema prefix.
        /// Otherwise, Duende Manager won't be able to access stored procedures and generate error(`Invalid object name 'identity4.xx'`).
        /// E.g: If your OperationalStoreSchemaName is 'identityserver4_operational', and IdentityStore and ConfigurationStore
        /// are in different database, then you need to set this value to `[identityserver4_operational].`
        /// </summary>
        string StoredProcedureSchemaPrefix { get; init; }
        /// <summary>
        /// Log records culture.
        /// </summary>
        CultureInfo AuditRecordsCulture { get; }
        /// <summary>
        /// Indicates if the Get methods are audited
        /// </summary>
        bool AuditReadActions { get; }
        /// <summary>
        /// Gets the supported admin ui token types.
        /// </summary>
        AdminUiSupportedTokens AdminUiTokenTypes { get; init; }

        /// <summary>
        /// Indicates what the ClientId of the Admin Ui OIDC client is.
        /// </summary>
        [Obsolete("Use WebhookOptions instead")] string ClientId { get; init; }
        /// <summary>
        /// Indicates what the ClientSecret of the Admin Ui OIDC client is.
        /// </summary>
        [Obsolete("Use WebhookOptions instead")] string ClientSecret { get; init; }

        /// <summary>
        /// Indicates what the ClientId of the Webhooks OIDC client is.
        /// </summary>
        [Obsolete("Use WebhookOptions instead")] string WebhookClientId { get; init; }
        /// <summary>
        /// Indicates what the ClientSecret of the Webhooks OIDC client is.
        /// </summary>
        [Obsolete("Use WebhookOptions instead")] string WebhookClientSecret { get; init; }

        /// <summary>
        /// Endpoint used by the password reset webhook; kept only so older configuration still
        /// binds, with WebhookOptions as the replacement.
        /// </summary>
        [Obsolete("Use WebhookOptions instead")] string PasswordResetEndpoint { get; init; }
        /// <summary>
        /// Endpoint used by the registration confirmation webhook; read from configuration that
        /// predates WebhookOptions, which supersedes it.
        /// </summary>
        [Obsolete("Use WebhookOptions instead")] string RegistrationConfirmationEndpoint { get; init; }
        /// <summary>
        /// Endpoint used by the MFA reset webhook; like the other obsolete members, callers compile
        /// with a warning until moved to WebhookOptions.
        /// </summary>
        [Obsolete("Use WebhookOptions instead")] string ResetMFAEndpoint { get; init; }
    }
}
