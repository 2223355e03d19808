/*
 * Saves webhook settings and keeps one machine client in step with them. The client is created
 * when a webhook is enabled and none exists, and deleted when the last enabled webhook is switched
 * off; otherwise its allowed scopes are refreshed. The client id and secret are taken from the
 * stored configuration, not from the caller. The configuration is written twice, once before any
 * client change and once after, so the second write records the resulting client id and secret.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using GalviZa.Manager.BusinessLogic.Configuration;
using GalviZa.Manager.BusinessLogic.Entities.Configuration.Webhooks;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Interfaces.Services;
using Microsoft.AspNetCore.Identity;
using GalviZa.Manager.BusinessLogic.Models.Clients;

namespace GalviZa.Manager.BusinessLogic.Logic.Services;

public class WebhookConfigurationService : IWebhookConfigurationService
{
    private readonly IWebhookStore store;
    private readonly IClientServiceFactory clientServiceFactory;
    private readonly IAdminUIConfiguration adminUIConfiguration;

    public WebhookConfigurationService(IWebhookStore store, IClientServiceFactory clientServiceFactory, IAdminUIConfiguration adminUIConfiguration)
    {
        this.store = store ?? throw new ArgumentNullException(nameof(store));
        this.clientServiceFactory = clientServiceFactory ?? throw new ArgumentNullException(nameof(clientServiceFactory));
        this.adminUIConfiguration = adminUIConfiguration ?? throw new ArgumentNullException(nameof(adminUIConfiguration));
    }

    /// <summary>
    /// Passes straight through to the store, which creates a default configuration when none is
    /// saved yet.
    /// </summary>
    public async Task<WebhookConfiguration> GetWebhookConfiguration()
    {
        return await store.GetWebhookConfiguration();
    }

    public async Task<IdentityResult> UpdateWebhookConfiguration(WebhookConfiguration updatedConfiguration)
    {
        if (updatedConfiguration == null) throw new ArgumentNullException(nameof(updatedConfiguration));

        var currentWebhookConfiguration = await store.GetWebhookConfiguration();

        // Whatever client id and secret the caller sent are overwritten with the stored ones, so
        // the two flags below compare against the real current state.
        updatedConfiguration.ClientId = currentWebhookConfiguration.ClientId;
        updatedConfiguration.ClientSecret = currentWebhookConfiguration.ClientSecret;
        
        // we need to create a client if a webhook is enabled and no client exists yet
        bool needsClientCreated = updatedConfiguration.Webhooks.Any(x => x.Value.Enabled) &&
                                  string.IsNullOrEmpty(currentWebhookConfiguration.ClientId);

        // we need to remove a client if last webhook is disabled
        bool needsClientDeleted = !updatedConfiguration.Webhooks.Any(x => x.Value.Enabled) &&
                                  currentWebhookConfiguration.Webhooks.Any(x => x.Value.Enabled) &&
                                  !string.IsNullOrEmpty(currentWebhookConfiguration.ClientId);

        // The first write saves the webhook changes before any client work. If a later client step
        // fails, these changes stay saved while the client fields keep their old values.
        var result = await store.UpdateWebhookConfiguration(updatedConfiguration);
        if (!result.Succeeded)
        {
            return result;
        }

        // needsClientCreated and needsClientDeleted cannot both be true, since one needs an
        // enabled webhook and the other needs none.
        if (needsClientCreated)
        {
            var (createClientResult, updatedConfigWithClient) = await CreateWebhookClient(updatedConfiguration);

            if (!createClientResult.Succeeded)
            {
                // The first write kept the stored empty client id, so saving again sets
                // needsClientCreated once more and retries creation.
                return IdentityResult.Failed( new IdentityError
                {
                    Description = "Saved configuration but unable to create a client possibly due to a client ID clash - please fix the issue and try saving again"
                });
            }

            updatedConfiguration.ClientId = updatedConfigWithClient.ClientId;
            updatedConfiguration.ClientSecret = updatedConfigWithClient.ClientSecret;
        }

        // For example, if the stored config has webhook A enabled with a client id and the update
        // disables A, the client is deleted and its id and secret are cleared before the final
        // write.
        if (needsClientDeleted)
        {
            var clientService = clientServiceFactory.Create();
            var deleteClientResult = await clientService.Delete(currentWebhookConfiguration.ClientId);

            if (!deleteClientResult.Succeeded)
            {
                return deleteClientResult;
            }

            updatedConfiguration.ClientId = null;
            updatedConfiguration.ClientSecret = null;
        }
        else if(!needsClientCreated && !string.IsNullOrEmpty(updatedConfiguration.ClientId))
        {
            // Runs when a client exists and at least one webhook stays enabled or all stay
            // disabled.
            result = await UpdateWebhookClientScopes(updatedConfiguration);
            if (!result.Succeeded)
            {
                return result;
            }
        }

        // The second write persists the client id and secret set above, and its result is what the
        // caller receives.
        result = await store.UpdateWebhookConfiguration(updatedConfiguration);
        return result;
    }

    /// <summary>
    /// Builds and registers the client, then writes its id and secret onto the passed configuration
    /// even when registration fails. The caller checks the result before copying them.
    /// </summary>
    private async Task<(IdentityResult Result, WebhookConfiguration UpdatedConfig)> CreateWebhookClient(WebhookConfiguration updatedConfiguration)
    {
        if (updatedConfiguration == null) throw new ArgumentNullException(nameof(updatedConfiguration));

        var clientService = clientServiceFactory.Create();
        string clientId;
        string clientSecret;

        // A configured id wins; a blank or whitespace setting falls back to the fixed default id.
        if (string.IsNullOrWhiteSpace(adminUIConfiguration.WebhookClientId))
        {
            clientId = "admin_ui_webhooks";
        }
        else
        {
            clientId = adminUIConfiguration.WebhookClientId;
        }
        
        if (!string.IsNullOrWhiteSpace(adminUIConfiguration.WebhookClientSecret))
        {
            clientSecret = adminUIConfiguration.WebhookClientSecret;
        }
        else
        {
            // Without a configured secret a new random GUID string is used, so each creation gets
            // a different secret.
            clientSecret = Guid.NewGuid().ToString();
        }

        // Scopes come from every webhook, enabled or not, with duplicates removed. Two webhooks
        // sharing one scope name yield one entry.
        var result = await clientService.WizardCreate(new NewGenericWizardClient
        {
            ClientType = GenericClientType.Machine,
            ClientId = clientId,
            ClientName = clientId,
            Secrets = [new Secret() { Type = "SharedSecret", Value = clientSecret }],
            AllowedScopes = updatedConfiguration.Webhooks.Select(webhook => webhook.Value.ScopeName).Distinct().ToList()
        });
        
        updatedConfiguration.ClientId = clientId;
        updatedConfiguration.ClientSecret = clientSecret;

        return (result, updatedConfiguration);
    }

    /// <summary>
    /// Updates the client's scopes
    /// </summary>
    /// <param name="updatedConfiguration">The updated configuration</param>
    /// <returns>The <see cref="IdentityResult"/></returns>
    private async Task<IdentityResult> UpdateWebhookClientScopes(WebhookConfiguration updatedConfiguration)
    {
        if (updatedConfiguration == null) throw new ArgumentNullException(nameof(updatedConfiguration));

        IClientService clientService = clientServiceFactory.Create();
        // The client is looked up by the id already copied from the stored configuration.
        var existing = await clientService.GetByClientId(updatedConfiguration.ClientId);
        if (existing == null)
        {
            return IdentityResult.Failed( new IdentityError
            {
                Description = "Cannot find existing webhook configuration client"
            });
        }
        // The scope list is replaced entirely with the distinct scope names of all webhooks,
        // matching what creation grants.
        existing.AllowedScopes.Clear();
        existing.AllowedScopes = updatedConfiguration.Webhooks.Select(webhook => webhook.Value.ScopeName).Distinct().ToList();
        var result = await clientService.Update(existing);
        return result;
    }
}
