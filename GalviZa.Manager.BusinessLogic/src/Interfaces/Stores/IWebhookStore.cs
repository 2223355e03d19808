/*
 * Storage contract for webhook configuration, with a read-only flag next to get, update and
 * enabled-webhook listing.
 */
using GalviZa.Manager.BusinessLogic.Entities.Configuration.Webhooks;
using Microsoft.AspNetCore.Identity;

namespace GalviZa.Manager.BusinessLogic.Interfaces.Stores;

public interface IWebhookStore
{
    bool IsReadOnly { get; }

    Task<WebhookConfiguration> GetWebhookConfiguration();
    /// <summary>
    /// The list is nullable, so callers must handle null as well as an empty list.
    /// </summary>
    Task<List<WebhookNames>?> GetEnabledWebhooks();
    Task<IdentityResult> UpdateWebhookConfiguration(WebhookConfiguration updatedConfiguration);
}
