/*
 * Reads and deletes server-side sessions, each call opening its own unit of work from the factory
 * and disposing it before returning. Listing and single lookups go straight to the persisted grant
 * repository. Deletion first reads the webhook configuration. When the session-delete webhook is
 * enabled, the removal is handed to that endpoint through the webhook service and the database is
 * left alone. Otherwise the session is looked up, deleted and committed locally.
 */
using GalviZa.Manager.BusinessLogic.Entities;
using GalviZa.Manager.BusinessLogic.Entities.Configuration.Webhooks;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Exceptions;
using GalviZa.Manager.BusinessLogic.Interfaces.IdentityServer;
using GalviZa.Manager.BusinessLogic.Interfaces.Services;
using GalviZa.Manager.BusinessLogic.Logic.Extensions;
using Cydetra.CustomIdentity.Exceptions;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace GalviZa.Manager.BusinessLogic.Logic.Services
{
    /// <summary>
    /// The server side sessions service
    /// </summary>
    /// <seealso cref="GalviZa.Manager.BusinessLogic.Interfaces.Services.IServerSideSessionService" />
    public class ServerSideSessionService : IServerSideSessionService
    {
        /// <summary>
        /// The unit of work factory
        /// </summary>
        private readonly IUnitOfWorkFactory unitOfWorkFactory;
        /// <summary>
        /// Used only by deletion, to forward the removal to the configured endpoint.
        /// </summary>
        private readonly IWebhookService webhookService;
        /// <summary>
        /// Read on every deletion to decide whether the webhook or the local repository handles it.
        /// </summary>
        private readonly IWebhookConfigurationService webhookConfigurationService;

        /// <summary>
        /// Initializes a new instance of the <see cref="ServerSideSessionService"/> class.
        /// </summary>
        /// <param name="unitOfWorkFactory">The unit of work factory.</param>
        /// <exception cref="ArgumentNullException">unitOfWorkFactory</exception>
        public ServerSideSessionService(IUnitOfWorkFactory unitOfWorkFactory, IWebhookService webhookService, IWebhookConfigurationService webhookConfigurationService)
        {
            // Each dependency is checked once here, so the methods can use the fields without
            // their own null checks.
            this.unitOfWorkFactory = unitOfWorkFactory ?? throw new ArgumentNullException(nameof(unitOfWorkFactory));
            this.webhookService = webhookService ?? throw new ArgumentNullException(nameof(webhookService));
            this.webhookConfigurationService = webhookConfigurationService ?? throw new ArgumentNullException(nameof(webhookConfigurationService));
        }

        /// <summary>
        /// Gets the server side sessions asynchronous.
        /// </summary>
        /// <param name="pagination">The pagination.</param>
        /// <param name="filters">The filters.</param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException">pagination</exception>
        public async Task<PagedResult<ServerSideSession>> GetServerSideSessions(Pagination pagination, ServerSideSessionFilters filters)
        {
            // Only pagination is required; filters go to the repository as given.
            if (pagination == null) throw new ArgumentNullException(nameof(pagination));

            using (var uow = unitOfWorkFactory.Create())
            {
                var findServerSideSessionsPagedQueryResult = await uow.PersistedGrantRepository.GetServerSideSessions(pagination, filters);

                // Shrinks the caller's own Pagination object to the number of rows actually
                // returned, so a short last page reports its true size. For example, PageSize 20
                // with 7 results becomes 7, while 20 or more results leave it at 20. The caller
                // sees this change after the call.
                pagination.PageSize = findServerSideSessionsPagedQueryResult.Results
                    .Count() < pagination.PageSize ? findServerSideSessionsPagedQueryResult.Results.Count() : pagination.PageSize;

                // The paged result is built from the adjusted pagination, carries the repository's
                // overall total rather than the page count, and is flagged as already sorted.
                return new PagedResult<ServerSideSession>(pagination)
                {
                    TotalCount = findServerSideSessionsPagedQueryResult.TotalSessions,
                    Results = findServerSideSessionsPagedQueryResult.Results,
                    IsSorted = true
                };
            }
        }

        /// <summary>
        /// Gets the server side session by session id.
        /// </summary>
        /// <param name="sessionId">The session id</param>
        /// <returns>
        /// The server side session
        /// </returns>
        public async Task<ServerSideSession> GetServerSideSession(string sessionId)
        {
            // Whitespace-only ids are rejected too, yet the exception type is still
            // ArgumentNullException.
            if (string.IsNullOrWhiteSpace(sessionId))
            {
                throw new ArgumentNullException(nameof(sessionId));
            }
            
            using (IUnitOfWork uow = unitOfWorkFactory.Create())
            {
                ServerSideSession serverSideSession = await uow.PersistedGrantRepository.GetServerSideSession(sessionId);

                return serverSideSession;
            }
        }

        /// <summary>
        /// Deletes the server side session.
        /// </summary>
        /// <param name="sessionId">The session id</param>
        public async Task DeleteServerSideSession(string sessionId)
        {
            if (string.IsNullOrWhiteSpace(sessionId))
            {
                throw new ArgumentNullException(nameof(sessionId));
            }
            
            // The configuration is fetched on every call, so a change to the webhook settings
            // takes effect on the next deletion.
            var webhookConfig = await webhookConfigurationService.GetWebhookConfiguration();
            // An enabled delete webhook replaces the local deletion entirely: the early return
            // below means the repository is never touched on this path.
            if (webhookConfig.Webhooks[WebhookNames.ServerSideSessionDelete].Enabled)
            {
                var webhook = webhookConfig.Webhooks[WebhookNames.ServerSideSessionDelete];

                // The endpoint receives the session id and the DELETE action, and only its boolean
                // outcome is checked.
                bool webhookInvocationSuccess = await webhookService.ExecuteWebhook(new WebhookDataDto()
                {
                    ServerSideSessionId = sessionId,
                    EndpointUrl = webhook.Url,
                    HTTPAction = WebhookHTTPType.DELETE
                });
                if (!webhookInvocationSuccess) throw new DeleteServerSideSessionException("Error calling server side session removal endpoint");
                return;
            }

            using (IUnitOfWork uow = unitOfWorkFactory.Create())
            {
                ServerSideSession ss = await uow.PersistedGrantRepository.GetServerSideSession(sessionId);
                // Existence is checked first, so an unknown id produces a not-found error before
                // the delete call is reached.
                if (ss == null) throw new ServerSideSessionNotFoundException($"Cannot find session with Id: {sessionId}");

                await uow.PersistedGrantRepository.DeleteServerSideSession(sessionId);
                // Nothing is saved until this commit, and a failed commit becomes an exception
                // carrying its errors converted to text.
                var result = await uow.Commit();

                if (!result.Succeeded)
                {
                    throw new DatabaseSaveChangesFailureException(result.Errors.ConvertToString());
                }
            }
        }

    }
}
