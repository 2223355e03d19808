using GalviZa.Manager.BusinessLogic.Configuration;
using GalviZa.Manager.BusinessLogic.Entities.Configuration.Webhooks;

namespace GalviZa.Manager.BusinessLogic.Bootstrap;

/// <summary>
/// What every platform's configuration bootstrap shares: the console's configuration, and the
/// first webhook configuration built from its webhook options.
/// </summary>
public abstract class BaseConfigurationBootstrap
{
    /// <summary>
    /// The webhook client's id when none is configured; also the name of the webhook scope.
    /// </summary>
    protected const string DefaultWebhookClientId = "admin_ui_webhooks";

    protected readonly IAdminUIConfiguration adminUiConfiguration;

    protected BaseConfigurationBootstrap(IAdminUIConfiguration adminUiConfiguration)
    {
        this.adminUiConfiguration = adminUiConfiguration ?? throw new ArgumentNullException(nameof(adminUiConfiguration));
    }

    /// <summary>
    /// Every configured webhook with a URL is enabled under the webhook scope; without a configured
    /// client the default id and a new random secret are used.
    /// </summary>
    protected WebhookConfiguration CreateWebhookConfiguration()
    {
        var options = adminUiConfiguration.WebhookOptions;
        var configuration = new WebhookConfiguration
        {
            ClientId = string.IsNullOrEmpty(options?.ClientId) ? DefaultWebhookClientId : options.ClientId,
            ClientSecret = string.IsNullOrEmpty(options?.ClientSecret) ? Guid.NewGuid().ToString() : options.ClientSecret
        };

        foreach (var (name, webhook) in options?.Webhooks ?? new())
        {
            if (!string.IsNullOrEmpty(webhook?.Url))
            {
                configuration.Webhooks[name] = new Webhook { Url = webhook.Url, Enabled = true, ScopeName = DefaultWebhookClientId };
            }
        }

        return configuration;
    }
}
