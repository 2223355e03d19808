using GalviZa.Manager.BusinessLogic.Configuration.Database;
namespace GalviZa.Manager.BusinessLogic.Configuration;

/// <summary>
/// Settings that only the Duende deployment needs. IDuendeAdminUISettings combines them with the
/// shared settings.
/// </summary>
public interface IDuendeSpecificSettings
{
    
    
    /// <summary>
    /// The Database Connection String for Duende IdentityServer
    /// </summary>
    string IdentityServerConnectionString { get; set; }	

    /// <summary>
    /// The Database Connection String for Duende IdentityServer Operational (i.e., PersistentGrant etc)
    /// </summary>
    string OperationalConnectionString { get; set; }
    

    /// <summary>
    /// Operational Store Schema name. In Duende if you using the SSO Extension you will usually need DuendeIdentityServer.
    /// </summary>
    string OperationalStoreSchemaName { get; set; }

    /// <summary>
    /// Configuration Store Schema name. In Duende if you using the SSO Extension you will usually need DuendeIdentityServerConfig
    /// </summary>
    string ConfigurationStoreSchemaName { get; set; }


    /// <summary>
    /// Stored Procedure Schema Prefix. By default 'dbo.<see cref="StoredProcedureSchemaPrefix"/>'
    /// </summary>
    string StoredProcedureSchemaPrefix { get; set; }
    
    /// <summary>
    /// The supported token types.
    /// </summary>
    AdminUiSupportedTokens AdminUiTokenTypes { get; set; }
}



/// <summary>
/// Full settings contract: the shared settings, the Duende-specific settings, and the migration,
/// feature flag and webhook options.
/// </summary>
public interface IDuendeAdminUISettings: IAdminUISharedSettings, IDuendeSpecificSettings
{
    MigrationOptions MigrationOptions { get; set; }
  
    DuendeFeatureSettings FeatureFlagOptions { get; set; }
    
    DuendeWebhookOptions WebhookOptions { get; set; }
}
