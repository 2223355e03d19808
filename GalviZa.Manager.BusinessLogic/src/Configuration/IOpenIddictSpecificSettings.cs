using System.Globalization;

using GalviZa.Manager.BusinessLogic.Configuration.Options;

namespace GalviZa.Manager.BusinessLogic.Configuration
{
    /// <summary>
    /// Interface providing access to the configuration of GalviZa
    /// </summary>
    public interface IOpenIddictSpecificSettings
    {
        /// <summary>
        /// Gets the OpenIddict connection string.
        /// </summary>
        string OpenIddictConnectionString { get; }
        /// <summary>
        /// Gets the supported languages.
        /// </summary>
        CultureInfo[] SupportedLanguages { get; }
        /// <summary>
        /// Access policies added by configuration on top of whatever policies the back end already
        /// defines; an empty array adds none.
        /// </summary>
        AccessPolicyOption[] CustomAccessPolicies { get; }
        /// <summary>
        /// Grant type names accepted beyond the standard ones, taken as plain strings with no
        /// format enforced here.
        /// </summary>
        string[] CustomGrantTypes { get; }
        /// <summary>
        /// Gets the webhook configuration.
        /// </summary>
        WebhookOptions WebhookOptions { get; init; }
    }
}
