using GalviZa.Manager.BusinessLogic.Dtos.Webhook;
using GalviZa.Manager.BusinessLogic.Entities.Configuration.Webhooks;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Exceptions;
using GalviZa.Manager.BusinessLogic.Interfaces.IdentityServer;
using GalviZa.Manager.BusinessLogic.Interfaces.Services;
using GalviZa.Manager.BusinessLogic.Logic.Extensions;
using GalviZa.Manager.BusinessLogic.Shared.Models;
using Microsoft.AspNetCore.Identity;
using Cydetra.CustomIdentity.Exceptions;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace GalviZa.Manager.BusinessLogic.Logic.Services;

/// <summary>
/// Lists, reads and deletes server-side login sessions; deletion goes through a webhook instead of
/// the database when one is enabled.
/// </summary>
public class ServerSideSessionService : IServerSideSessionService
{
    private readonly IUnitOfWorkFactory unitOfWorkFactory;
    private readonly IWebhookService webhookService;
    private readonly IWebhookConfigurationService webhookConfigurationService;

    public ServerSideSessionService(
        IUnitOfWorkFactory unitOfWorkFactory,
        IWebhookService webhookService,
        IWebhookConfigurationService webhookConfigurationService)
    {
        this.unitOfWorkFactory = unitOfWorkFactory ?? throw new ArgumentNullException(nameof(unitOfWorkFactory));
        this.webhookService = webhookService ?? throw new ArgumentNullException(nameof(webhookService));
        this.webhookConfigurationService = webhookConfigurationService ?? throw new ArgumentNullException(nameof(webhookConfigurationService));
    }

    /// <summary>
    /// Gets paginated, searchable results of server-side sessions
    /// </summary>
    /// 
    /// <exception cref="ArgumentNullException">pagination parameter is null</exception>
    /// <exception cref="InvalidPaginationException">PageNo in the pagination parameter is too high</exception>
    /// <exception cref="InvalidSortingException">Sort Term specified in filters does not exist</exception>
    /// 
    /// <param name="pagination">Pagination details</param>
    /// <param name="filters">Predicate filters</param>
    /// <returns>A paginated result</returns>
    public async Task<PagedResult<ServerSideSession>> GetServerSideSessions(Pagination pagination, ServerSideSessionFilters filters)
    {
        if (pagination is null)
        {
            throw new ArgumentNullException(nameof(pagination));
        }

        using (IUnitOfWork uow = unitOfWorkFactory.Create())
        {
            var result = await uow.PersistedGrantRepository.GetServerSideSessions(pagination, filters);

            // Shrinks PageSize to the number of rows actually returned, e.g. a last page with 3
            // rows and PageSize 10 reports 3. This mutates the caller's pagination object, which
            // the PagedResult then copies from.
            pagination.PageSize = result.Results.Count() < pagination.PageSize ? result.Results.Count() : pagination.PageSize;

            return new PagedResult<ServerSideSession>(pagination)
            {
                TotalCount = result.TotalSessions,
                Results = result.Results,
                IsSorted = true
            };
        }
    }

    /// <summary>
    /// Gets a server-side session
    /// </summary>
    /// 
    /// <exception cref="ArgumentNullException">sessionId is null</exception>
    /// 
    /// <param name="sessionId">The session Id</param>
    /// <returns>Server-side session or null if no session found</returns>
    public async Task<ServerSideSession> GetServerSideSession(string sessionId)
    {
        if (string.IsNullOrWhiteSpace(sessionId))
        {
            // Whitespace-only ids are rejected as well as null.
            throw new ArgumentNullException(nameof(sessionId));
        }

        using (IUnitOfWork uow = unitOfWorkFactory.Create())
        {
            return await uow.PersistedGrantRepository.GetServerSideSession(sessionId);
        }
    }

    /// <summary>
    /// Deletes a server-side session
    /// </summary>
    /// 
    /// <exception cref="ArgumentNullException">sessionId is null</exception>
    /// <exception cref="ServerSideSessionNotFoundException">Server-side session cannot be found</exception>
    /// <exception cref="DeleteServerSideSessionException">Exception generation from response if webhook returns a false success</exception>
    /// <exception cref="DatabaseSaveChangesFailureException">Exception generated from commit</exception>
    /// 
    /// <param name="sessionId">The session Id to remove</param>
    /// <returns>Awaitable task</returns>
    public async Task DeleteServerSideSession(string sessionId)
    {
        if (string.IsNullOrWhiteSpace(sessionId))
        {
            throw new ArgumentNullException(nameof(sessionId));
        }

        // The configuration is read on every delete, so enabling or disabling the webhook takes
        // effect without a restart.
        var webhookConfig = await webhookConfigurationService.GetWebhookConfiguration();

        // The indexer must find a ServerSideSessionDelete entry; a configuration without one fails
        // here before any deletion path runs.
        if (webhookConfig.Webhooks[WebhookNames.ServerSideSessionDelete].Enabled)
        {
            var wh = webhookConfig.Webhooks[WebhookNames.ServerSideSessionDelete];

            var dto = new SingleUserWebhookDataDto()
            {
                ServerSideSessionId = sessionId,
                EndpointUrl = wh.Url,
                HttpAction = WebhookHTTPType.DELETE
            };

            // With the webhook enabled, the remote endpoint alone performs the removal; no
            // existence check is made and the local store is not touched.
            var result = await webhookService.ExecuteWebhook(dto);

            if (result == false)
            {
                throw new DeleteServerSideSessionException($"Error calling server side session removal endpoint");
            }

            // Returning here keeps the database path from also deleting the session after a
            // successful webhook call.
            return;
        }

        using (IUnitOfWork uow = unitOfWorkFactory.Create())
        {
            // Checked first so a missing session surfaces as a not-found error rather than a
            // silent no-op.
            var toDelete = await uow.PersistedGrantRepository.GetServerSideSession(sessionId);

            if (toDelete == null)
            {
                throw new ServerSideSessionNotFoundException($"Cannot find session with Id: {sessionId}");
            }

            await uow.PersistedGrantRepository.DeleteServerSideSession(sessionId);

            // The delete is only staged until this commit; a failed commit is turned into an
            // exception carrying the joined error text.
            IdentityResult result = await uow.Commit();

            if(result.Succeeded == false)
            {
                throw new DatabaseSaveChangesFailureException(result.Errors.ConvertToString());
            }
        }
    }
}
