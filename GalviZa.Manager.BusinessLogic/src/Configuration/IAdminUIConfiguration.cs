using GalviZa.Manager.BusinessLogic.Configuration.Options;

namespace GalviZa.Manager.BusinessLogic.Configuration;

/// <summary>
/// The console's resolved configuration: the shared, platform-specific and migration settings, with
/// the feature switches and webhook options. AdminUIConfigurationShared implements it.
/// </summary>
public interface IAdminUIConfiguration : IAdminUISharedConfiguration, IDuendeSpecificConfiguration,
    IOpenIddictSpecificConfiguration, IAdminUIMigrationSettings
{
    bool UsingAdminUiPackage { get; }
    SupportedIdentityPlatforms IdentityPlatform { get; }
    FeatureSettingsOptions FeatureFlagOptions { get; }
    WebhookOptions WebhookOptions { get; }

    /// <summary>
    /// Each of these is obsolete; new code reads ClientId, ClientSecret and Webhooks from
    /// WebhookOptions.
    /// </summary>
    [Obsolete("Use WebhookOptions instead")] string WebhookClientId { get; }
    [Obsolete("Use WebhookOptions instead")] string WebhookClientSecret { get; }
    [Obsolete("Use WebhookOptions instead")] string ClientId { get; }
    [Obsolete("Use WebhookOptions instead")] string ClientSecret { get; }
    [Obsolete("Use WebhookOptions instead")] string PasswordResetEndpoint { get; }
    [Obsolete("Use WebhookOptions instead")] string RegistrationConfirmationEndpoint { get; }
    [Obsolete("Use WebhookOptions instead")] string ResetMFAEndpoint { get; }

    /// <summary>
    /// Run once the settings are resolved; one rule rejects an empty IdentityServerConnectionString
    /// when no factory type is set.
    /// </summary>
    void Validate();
}
