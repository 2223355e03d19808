/*
 * Reads and replaces the webhook configuration as a whole. The update reports its outcome as an
 * IdentityResult.
 */
using System.Threading.Tasks;
using GalviZa.Manager.BusinessLogic.Entities.Configuration.Webhooks;
using Microsoft.AspNetCore.Identity;

namespace GalviZa.Manager.BusinessLogic.Logic.Services
{
    public interface IWebhookConfigurationService
    {
        public Task<WebhookConfiguration> GetWebhookConfiguration();
        public Task<IdentityResult> UpdateWebhookConfiguration(WebhookConfiguration updatedConfiguration);
    }
}
