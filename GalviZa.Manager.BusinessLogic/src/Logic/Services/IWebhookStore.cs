/*
 * Storage contract for webhook configuration. It reads the configuration, replaces it with an
 * IdentityResult as the outcome, or lists the names of enabled webhooks.
 */
using System.Collections.Generic;
using GalviZa.Manager.BusinessLogic.Entities.Configuration.Webhooks;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Identity;

namespace GalviZa.Manager.BusinessLogic.Logic.Services
{
    public interface IWebhookStore
    {
        Task<WebhookConfiguration> GetWebhookConfiguration();
        Task<List<WebhookNames>> GetEnabledWebhooks();
        Task<IdentityResult> UpdateWebhookConfiguration(WebhookConfiguration updatedConfiguration);
    }
}
