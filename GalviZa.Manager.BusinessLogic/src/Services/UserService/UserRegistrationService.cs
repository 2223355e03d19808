/*
 * Sends registration-confirmation webhooks after users are created, either for one user or for a
 * batch. Each overload reads the stored webhook configuration, takes the endpoint URL from the
 * entry for its webhook name, builds a POST payload from the users' email, user name and subject
 * id, and hands it to the webhook service. A false result from that call is turned into a
 * UserRegistrationException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GalviZa.Manager.BusinessLogic.Dtos.Webhook;
using GalviZa.Manager.BusinessLogic.Entities.Configuration.Webhooks;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Interfaces.Services;
using GalviZa.Manager.BusinessLogic.Interfaces.Stores;
using Cydetra.CustomIdentity.Exceptions;
using Cydetra.CustomIdentity.Interfaces;

namespace GalviZa.Manager.BusinessLogic.Services.UserService;

public class UserRegistrationService : IUserRegistrationService
{
    private readonly IWebhookService webhookTokenService;
    private readonly IWebhookStore webhookStore;

    public UserRegistrationService(
        IWebhookService webhookTokenService,
        IWebhookStore webhookStore)
    {
        this.webhookTokenService = webhookTokenService ?? throw new ArgumentNullException(nameof(webhookTokenService));
        this.webhookStore = webhookStore ?? throw new ArgumentNullException(nameof(webhookStore));
    }

    /// <summary>
    /// Single-user form, which uses the UserRegistration webhook entry and sends the ISSOUser's Id
    /// as the subject id.
    /// </summary>
    public async Task RegistrationConfirmation(ISSOUser user)
    {
        var config = await this.webhookStore.GetWebhookConfiguration();
        var executionResult = await webhookTokenService.ExecuteWebhook(new SingleUserWebhookDataDto()
        {
            EndpointUrl = config!.Webhooks[WebhookNames.UserRegistration].Url,
            Email = user.Email,
            UserName = user.UserName,
            SubjectId = user.Id,
            HttpAction = WebhookHTTPType.POST
        });

        // The method does not remove the user when the call fails, so the thrown message states
        // that the user was created.
        if (!executionResult)
        {
            throw new UserRegistrationException(
                "User created but registration confirmation endpoint call failed");
        }
    }

    /// <summary>
    /// Batch form, which makes one webhook call for the whole list through the BulkUserRegistration
    /// entry, mapping each User's Username and Subject into a WebhookUserDto. An empty list still
    /// sends a call, with an empty Users array.
    /// </summary>
    public async Task RegistrationConfirmation(List<User> users)
    {
        var config = await this.webhookStore.GetWebhookConfiguration();
        var executionResult = await webhookTokenService.ExecuteWebhook(new MultipleUserWebhookDataDto()
        {
            EndpointUrl = config!.Webhooks[WebhookNames.BulkUserRegistration].Url,
            Users = users.Select(u => new WebhookUserDto()
            {
                Email = u.Email,
                UserName = u.Username,
                SubjectId = u.Subject
            }).ToArray(),
            HttpAction = WebhookHTTPType.POST
        });

        // The exception is raised after the call regardless of how many users were sent, so
        // callers cannot tell which users were confirmed.
        if (!executionResult)
        {
            throw new UserRegistrationException(
                "Users created but registration confirmation endpoint call failed");
        }
    }
}
