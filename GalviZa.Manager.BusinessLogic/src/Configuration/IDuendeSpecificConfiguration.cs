namespace GalviZa.Manager.BusinessLogic.Configuration;

/// <summary>
/// Settings that apply only when the identity platform is Duende IdentityServer.
/// </summary>
public interface IDuendeSpecificConfiguration
{
    string IdentityServerConnectionString { get; }
    string OperationalConnectionString { get; }
    /// <summary>
    /// Schema names let the operational and configuration stores live outside the default schema.
    /// </summary>
    string OperationalStoreSchemaName { get; }
    string ConfigurationStoreSchemaName { get; }

    /// <summary>
    /// Allow the overriding of the default prefix of 'dbo' with a user specified value
    /// Will not take effect unless StoredProcedures is set to true
    /// </summary>
    string StoredProcedureSchemaPrefix { get; }

    /// <summary>
    /// Which token types the admin UI accepts from this platform.
    /// </summary>
    AdminUiSupportedTokens AdminUiTokenTypes { get; }
}
