/*
 * Saves webhook settings in a fixed order. It reads the stored configuration and copies its client
 * credentials onto the incoming one. From the old and new enabled flags it decides whether the
 * shared client must be created or deleted. It then saves the settings, changes the client, and
 * saves again so the stored credentials match the client. Any failing step returns its
 * IdentityResult at once, and the first save stays in place.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using GalviZa.Manager.BusinessLogic.Configuration;
using GalviZa.Manager.BusinessLogic.Entities.Configuration.Webhooks;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Interfaces.Services;
using GalviZa.Manager.BusinessLogic.Interfaces.Stores;
using Microsoft.AspNetCore.Identity;

namespace GalviZa.Manager.BusinessLogic.Services.WebhookService;
/// <summary>
/// Saves webhook settings and keeps the shared machine client in step. The client is created when
/// some webhook is enabled and none exists yet, and deleted when webhooks go from some enabled to
/// none. Otherwise its scopes are refreshed when it exists.
/// </summary>
public class WebhookConfigurationService : IWebhookConfigurationService
{
    private readonly IWebhookStore store;
    private readonly ISharedClientService sharedClientService;
    private readonly IAdminUIConfiguration adminUiConfiguration;

    public WebhookConfigurationService(
        IWebhookStore store,
        ISharedClientService sharedClientService,
        IAdminUIConfiguration adminUiConfiguration)
    {
        this.store = store ?? throw new ArgumentNullException(nameof(store));
        this.sharedClientService = sharedClientService ?? throw new ArgumentNullException(nameof(sharedClientService));
        this.adminUiConfiguration = adminUiConfiguration ?? throw new ArgumentNullException(nameof(adminUiConfiguration));
    }

    public async Task<WebhookConfiguration?> GetWebhookConfiguration()
    {
        var configuration = await this.store.GetWebhookConfiguration();
        return configuration;
    }

    public async Task<IdentityResult> UpdateWebhookConfiguration(
        WebhookConfiguration updatedConfiguration)
    {
        ArgumentNullException.ThrowIfNull(updatedConfiguration);

        var currentWebhookConfiguration = await this.store.GetWebhookConfiguration();
        // Credentials always come from the stored configuration, so values sent by the caller for
        // ClientId and ClientSecret are ignored.
        updatedConfiguration.ClientId = currentWebhookConfiguration!.ClientId;
        updatedConfiguration.ClientSecret = currentWebhookConfiguration.ClientSecret;

        // Creation needs both conditions. At least one webhook is enabled now and no client id is
        // stored, so a save after a failed creation tries again.
        var needsClientCreated =
            updatedConfiguration.Webhooks.Any(x => x.Value.Enabled)
            && string.IsNullOrEmpty(currentWebhookConfiguration.ClientId);
        // Deletion needs all three conditions: every webhook is now disabled, at least one was
        // enabled before, and a client id is stored. For example, stored {A enabled} with a client
        // and incoming {A disabled} deletes the client, but if every webhook was already disabled,
        // nothing is deleted. Creation needs an empty id and deletion a non-empty one, so both can
        // never be true at once.
        var needsClientDeleted =
            updatedConfiguration.Webhooks.All(x => !x.Value.Enabled)
            && currentWebhookConfiguration.Webhooks.Any(x => x.Value.Enabled)
            && !string.IsNullOrEmpty(currentWebhookConfiguration.ClientId);

        //get all changes saved to webhook config into system
        var updatedConfig = await TryUpdateWebhookConfig(updatedConfiguration);
        // This first save happens before any client change, so if it fails the shared client is
        // left untouched.
        if (!updatedConfig.Succeeded)
        {
            return updatedConfig;
        }

        //handle flip of creation/deletion status of the webhook
        if (needsClientCreated)
        {
            var (configUpdateResult, webhookResult) = await this.CreateWebhookClient(updatedConfiguration);
            // On failure, the settings from the first save are kept without a client id, so the
            // next save meets the creation condition again.
            if (!configUpdateResult.Succeeded)
            {
                return IdentityResult.Failed(new IdentityError() { Description = "Saved configuration but unable to create a client possibly due to a client ID clash - please fix the issue and try saving again" });
            }

            updatedConfiguration.ClientId = webhookResult.ClientId;
            updatedConfiguration.ClientSecret = webhookResult.ClientSecret;
        }
        else if (needsClientDeleted)
        {
            var deletionResult = await this.sharedClientService.Delete(currentWebhookConfiguration.ClientId!);
            if (!deletionResult.Succeeded)
            {
                return deletionResult;
            }

            // Cleared so the second save removes the stored credentials of the deleted client.
            updatedConfiguration.ClientId = null;
            updatedConfiguration.ClientSecret = null;
        }
        else if (!string.IsNullOrEmpty(updatedConfiguration.ClientId))
        {
            // Reached when a client exists and neither creation nor deletion applies, for example
            // when a scope name changed or another webhook was enabled alongside one already
            // enabled.
            var updateScopesResult = await this.UpdateWebhookClientScopes(updatedConfiguration);
            if (!updateScopesResult.Succeeded)
            {
                return updateScopesResult;
            }
        }

        // The second save stores the client id and secret set by the branch above.
        updatedConfig = await TryUpdateWebhookConfig(updatedConfiguration);
        return updatedConfig;
    }

    private async Task<IdentityResult> TryUpdateWebhookConfig(WebhookConfiguration configuration)
    {
        // A read-only store reports success without writing. UpdateWebhookConfiguration then goes
        // on to create, delete or update the client even though the settings are not persisted.
        if (store.IsReadOnly)
        {
            return IdentityResult.Success;
        }
        return await store.UpdateWebhookConfiguration(configuration);
    }

    private async Task<(IdentityResult, WebhookConfiguration)> CreateWebhookClient(
        WebhookConfiguration updatedConfiguration)
    {
        ArgumentNullException.ThrowIfNull(updatedConfiguration);

        // Uses the configured webhook client id when it is non-empty, otherwise the fixed id
        // "admin_ui_webhooks".
        var adminClientId = !string.IsNullOrEmpty(adminUiConfiguration!.WebhookOptions?.ClientId)
            ? adminUiConfiguration.WebhookOptions?.ClientId
            : "admin_ui_webhooks";

        // Without a configured secret, each creation generates a new GUID string as the secret.
        var secret =
            string.IsNullOrEmpty(adminUiConfiguration.WebhookOptions?.ClientSecret)
                ? Guid.NewGuid().ToString()
                : adminUiConfiguration.WebhookOptions?.ClientSecret;

        // Allowed scopes come from every webhook, enabled or not, with duplicates removed. For
        // example, scopes x, x and y give [x, y].
        var creationResult = await sharedClientService.Create(new SharedClientModel()
        {
            ClientType = GenericClientType.Machine.ToString(),
            ClientId = adminClientId!,
            ClientName = adminClientId!,
            Secrets = [secret!],
            AllowedScopes = updatedConfiguration.Webhooks
                .Select(webhook => webhook.Value.ScopeName)
                .Distinct().ToArray()
        });
        // The id and secret are written onto the configuration whatever creationResult says; the
        // caller checks the result before relying on them.
        updatedConfiguration.ClientId = adminClientId;
        updatedConfiguration.ClientSecret = secret;
        return (creationResult, updatedConfiguration);
    }

    private async Task<IdentityResult> UpdateWebhookClientScopes(
        WebhookConfiguration updatedConfiguration)
    {
        ArgumentNullException.ThrowIfNull(updatedConfiguration);

        // Built the same way as at creation, so the client's scopes stay matched to every
        // configured webhook, enabled or not.
        var allowedScopes = updatedConfiguration
            .Webhooks
            .Select(webhook => webhook.Value.ScopeName)
            .Distinct().ToArray();
        var deletionResult = await sharedClientService.UpdateScopes(
            updatedConfiguration.ClientId!,
            allowedScopes);

        return deletionResult;
    }
}
