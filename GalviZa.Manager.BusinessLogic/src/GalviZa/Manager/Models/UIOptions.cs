/*
 * Gathers settings sent to the UI: which features are configured or persisted, supported
 * languages, custom grant types and feature flags. As an authorization resource it identifies
 * itself by the fixed type "uiConfiguration".
 */
using GalviZa.Manager.BusinessLogic.Configuration;
using GalviZa.Manager.BusinessLogic.Interfaces;

namespace GalviZa.Manager.Models;

public class UIOptions : IAuthorizationResource
{
    public bool ResetPasswordConfigured { get; set; }

    public bool ResetMfaConfigured { get; set; }

    public FeatureFlagOptionsDto FeatureFlagOptions { get; set; }

    public bool PolicyPersistence { get; set; }

    public bool WebhookPersistence { get; set; }

    public bool StarterModePersistence { get; set; }

    public bool SamlPersistenceAvailable { get; set; }

    public LanguageOption[] SupportedLanguages { get; set; }

    public bool EnableAuditing { get; set; }

    public string[] CustomGrantTypes { get; set; }

    /// <summary>
    /// Defaults to true, so email stays required unless it is set to false.
    /// </summary>
    public bool RequireEmailInUsers { get; set; } = true;

    public bool DotNetNineOrLater { get; set; }

    #region IAuthorizationResource Members

    public string ResourceType => "uiConfiguration";

    public string ResourceIdentifier => string.Empty;

    #endregion
}
