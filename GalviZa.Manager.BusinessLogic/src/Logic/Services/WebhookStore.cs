/*
 * Keeps the whole webhook configuration as one serialized value under the "webhooks" key of the
 * configuration repository. Reads deserialize that value, and a read with nothing stored saves and
 * returns an empty default. Updates replace the stored value outright, with no merging.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GalviZa.Manager.Api.Policy;
using GalviZa.Manager.BusinessLogic.Entities.Configuration.Webhooks;
using Microsoft.AspNetCore.Identity;

namespace GalviZa.Manager.BusinessLogic.Logic.Services;

public class WebhookStore : IWebhookStore
{
    private readonly IAdminUIConfigurationRepository configurationRepository;
    private readonly ISerializer<WebhookConfiguration> serializer;

    private const string WebhookKey = "webhooks";

    public WebhookStore(
        IAdminUIConfigurationRepository configurationRepository,
        ISerializer<WebhookConfiguration> serializer)
    {
        this.configurationRepository = configurationRepository ?? throw new ArgumentNullException(nameof(configurationRepository));
        this.serializer = serializer ?? throw new ArgumentNullException(nameof(serializer));
    }

    public async Task<WebhookConfiguration> GetWebhookConfiguration()
    {
        var record = await configurationRepository.GetValue(WebhookKey);
        // With no saved record, a default is written and returned, or null if that write fails.
        if (record == null)
        {
            return await CreateDefaultWebhookConfiguration();
        }

        var result = serializer.Deserialize(record.Value);
        return result;
    }

    private async Task<WebhookConfiguration> CreateDefaultWebhookConfiguration()
    {
        var emptyWebhookConfiguration = new WebhookConfiguration();

        var value = serializer.Serialize(emptyWebhookConfiguration);

        var result = await configurationRepository.SetValue(WebhookKey, value);
        // The default is returned only once it is stored, so later reads find a record.
        return result.Succeeded ? emptyWebhookConfiguration : null;
    }

    public async Task<List<WebhookNames>> GetEnabledWebhooks()
    {
        WebhookConfiguration config = await GetWebhookConfiguration();

        var result = new List<WebhookNames>();

        // Names are collected in the order Webhooks enumerates them, and disabled entries are
        // skipped.
        foreach (var (webhookName, webhook) in config.Webhooks)
        {
            if (webhook.Enabled)
            {
                result.Add(webhookName);
            }
        }

        return result;
    }

    public async Task<IdentityResult> UpdateWebhookConfiguration(WebhookConfiguration updatedConfiguration)
    {
        if (updatedConfiguration == null) throw new ArgumentNullException(nameof(updatedConfiguration));

        // Overwrites the whole stored value, so callers that want to keep fields must read and
        // copy them first, as WebhookConfigurationService does with the client credentials.
        var value = serializer.Serialize(updatedConfiguration);

        var updateResult = await configurationRepository.SetValue(WebhookKey, value);
        return updateResult;
    }
}
