/*
 * Reads and updates webhook configuration; an update returns an IdentityResult carrying success or
 * errors.
 */
using GalviZa.Manager.BusinessLogic.Entities.Configuration.Webhooks;
using Microsoft.AspNetCore.Identity;

namespace GalviZa.Manager.BusinessLogic.Interfaces.Services;

public interface IWebhookConfigurationService
{
    Task<WebhookConfiguration> GetWebhookConfiguration();
    Task<IdentityResult> UpdateWebhookConfiguration(WebhookConfiguration updatedConfiguration);
}
