/*
 * Once a user has been created, this service reads the stored webhook configuration and takes the
 * URL registered under the user-registration webhook name. It asks the webhook service to POST the
 * user's email, user name and id to that URL. A false result is turned into a
 * UserRegistrationException, so callers learn that the user exists but the confirmation call
 * failed.
 */
using GalviZa.Manager.BusinessLogic.Entities.Configuration.Webhooks;
using GalviZa.Manager.BusinessLogic.Interfaces.Services;
using GalviZa.Manager.BusinessLogic.Interfaces.Stores;
using Cydetra.CustomIdentity.Exceptions;
using Cydetra.CustomIdentity.Interfaces;

namespace GalviZa.Manager.BusinessLogic.Logic.Services
{
    public class UserRegistrationService : IUserRegistrationService
    {
        private readonly IWebhookService webhookTokenService;
        private readonly IWebhookStore webhookStore;

        public UserRegistrationService(IWebhookService webhookTokenService, IWebhookStore webhookStore)
        {
            // Both dependencies are required, so a null one fails here at construction rather than
            // at the first confirmation.
            this.webhookStore = webhookStore ?? throw new ArgumentNullException(nameof(webhookStore));
            this.webhookTokenService = webhookTokenService ?? throw new ArgumentNullException(nameof(webhookTokenService));
        }

        public async Task RegistrationConfirmation(ISSOUser user)
        {
            var webhookConfiguration = await this.webhookStore.GetWebhookConfiguration();
            // The user's Id travels as SubjectId, and the verb is fixed to POST for this webhook.
            var executeWebhookResult = await this.webhookTokenService.ExecuteWebhook(new WebhookDataDto
            {
                EndpointUrl = webhookConfiguration.Webhooks[WebhookNames.UserRegistration].Url,
                Email = user.Email,
                UserName = user.UserName,
                SubjectId = user.Id,
                HTTPAction = WebhookHTTPType.POST
            });
            // Only a false result raises. The user already exists at this point, so the exception
            // reports a partial success rather than a failed creation.
            if (executeWebhookResult == false)
            {
                throw new UserRegistrationException("User created but registration confirmation endpoint call failed");
            }
        }
    }
}
