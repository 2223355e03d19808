/*
 * Persists the webhook configuration as one serialized value under the "webhooks" key of the admin
 * UI configuration repository. A read deserializes that value. When no value is stored, a default
 * configuration is written first and returned, or null is returned if that write fails. The
 * enabled webhook names are taken from such a read, and each update overwrites the whole value.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GalviZa.Manager.Api.Policy;
using GalviZa.Manager.BusinessLogic.Entities.Configuration.Webhooks;
using GalviZa.Manager.BusinessLogic.Interfaces.Stores;
using GalviZa.Manager.BusinessLogic.Repository;

namespace GalviZa.Manager.BusinessLogic.Stores;

public class WebhookStore(
    IAdminUIConfigurationRepository configurationRepository,
    ISerializer<WebhookConfiguration> serializer)
    : IWebhookStore
{
    private readonly IAdminUIConfigurationRepository configurationRepository =
        configurationRepository ?? throw new ArgumentNullException(nameof(configurationRepository));
    private readonly ISerializer<WebhookConfiguration> serializer =
        serializer ?? throw new ArgumentNullException(nameof(serializer));
    private const string WebhookKey = "webhooks";

    /// <summary>
    /// Always false, so WebhookConfigurationService's saves always reach the repository.
    /// </summary>
    public bool IsReadOnly => false;

    public async Task<WebhookConfiguration?> GetWebhookConfiguration()
    {
        var configurationValue = await configurationRepository.GetValue(WebhookKey);
        // A null entry means nothing has been stored yet, so the first read also seeds the
        // repository with defaults.
        if (configurationValue == null)
        {
            return await CreateDefaultWebhookConfiguration();
        }
        var configuration = serializer.Deserialize(configurationValue.Value);

        return configuration;
    }

    private async Task<WebhookConfiguration?> CreateDefaultWebhookConfiguration()
    {
        var configuration = new WebhookConfiguration();
        var result = await configurationRepository.SetValue(WebhookKey, serializer.Serialize(configuration));
        // The default is handed back only if it was stored, so later reads see the same
        // configuration.
        return !result.Succeeded ? null : configuration;
    }

    public async Task<List<WebhookNames>> GetEnabledWebhooks()
    {
        var configuration = await this.GetWebhookConfiguration();

        var enabledWebhooks = new List<WebhookNames>();

        // The configuration is dereferenced without a check, so a null from a failed default write
        // surfaces here. Names are added in the enumeration order of Webhooks.
        foreach (var (key, webhook) in configuration!.Webhooks)
        {
            if (webhook.Enabled)
            {
                enabledWebhooks.Add(key);
            }
        }

        return enabledWebhooks;
    }

    public async Task<Microsoft.AspNetCore.Identity.IdentityResult> UpdateWebhookConfiguration(
        WebhookConfiguration updatedConfiguration)
    {
        // The null check runs before serializing, so a null argument never reaches the repository.
        if (updatedConfiguration == null)
        {
            throw new ArgumentNullException(nameof(updatedConfiguration));
        }

        var serialized = serializer.Serialize(updatedConfiguration);
        var updated = await configurationRepository.SetValue(WebhookKey, serialized);
        return updated;
    }
}
