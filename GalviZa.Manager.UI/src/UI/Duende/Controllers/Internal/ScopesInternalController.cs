/*
 * Serves read-only scope queries for the admin UI. Each action first loads data from the scope
 * service, then asks the authorization handler whether the caller may view a scope. It writes an
 * audit record for the outcome and returns mapped DTOs. The permission check uses the first scope
 * returned, or a new DuendeLightweightScope when there is none, so the check runs even on an empty
 * result. GetById also fetches the paged resources and clients linked to the found scope before
 * mapping.
 */
using GalviZa.Manager.Authorization;
using GalviZa.Manager.BusinessLogic.Constants;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Interfaces;
using GalviZa.Manager.BusinessLogic.Interfaces.Services;
using GalviZa.Manager.BusinessLogic.Services.Auditing;
using GalviZa.Manager.BusinessLogic.Shared.Models;
using Microsoft.AspNetCore.Mvc;
using CYDETRA.Audit;
using static GalviZa.Manager.BusinessLogic.Constants.AuditableResourceType;
using static GalviZa.Manager.BusinessLogic.Constants.AuditResourceIdentifier;

namespace GalviZa.Manager.UI.Duende.Controllers.Internal
{
    /// <summary>
    /// Admin handlers for access scopes. Each action checks view permission and writes an audit
    /// record for both a denial and a success.
    /// </summary>
    // Reached through its interface only, not routed (the UI controller serves the routes).
    [NonController]
    public class ScopesInternalController : ControllerBase, IScopesInternalController
    {
        private readonly IScopesService service;
        private readonly IRecordAuditEventsService audit;
        private readonly IAuthorizationHandler authorizationHandler;

        /// <summary>
        /// All three dependencies are required, and a null one makes construction throw
        /// ArgumentNullException.
        /// </summary>
        public ScopesInternalController(IScopesService service, IRecordAuditEventsService audit, IAuthorizationHandler authorizationHandler)
        {
            this.service = service ?? throw new ArgumentNullException(nameof(service));
            this.audit = audit ?? throw new ArgumentNullException(nameof(audit));
            this.authorizationHandler = authorizationHandler ?? throw new ArgumentNullException(nameof(authorizationHandler));
        }
        public async Task<IActionResult> GetAllScopes()
        {
            var scopes = await service.GetAll();
            var firstScope = scopes.FirstOrDefault();

            // Only the first scope in the list is checked. When the list is empty, an empty
            // DuendeLightweightScope is passed instead, so CanView always receives a resource.
            var scopeResource = firstScope as IAuthorizationResource ?? new DuendeLightweightScope();

            var authorizationResult = await authorizationHandler.CanView(scopeResource);

            if (!authorizationResult.IsAuthorized)
            {
                audit.RecordUnauthorizedFailure(GalviZa.Manager.BusinessLogic.Constants.AuditActions.ActionGetAllScopes, AuditableResourceType.Scope, All, All);
                return Unauthorized(authorizationResult.FailureAdvice);
            }
            audit.RecordSuccess(GalviZa.Manager.BusinessLogic.Constants.AuditActions.ActionGetAllScopes, AuditableResourceType.Scope, All, All, new FormattedString("SuccessGetAllScopes", audit.GetResourceActor().DisplayName));
            // Scopes are mapped to DTOs only after the caller has passed authorization and the
            // success has been audited.
            return Ok(scopes.Select(g => g.ToDto()).ToList());
        }

        public async Task<IActionResult> GetPaginated(int page = 1, int pagesize = 25, string name = null)
        {
            // The page is fetched before authorization because the permission check needs a scope
            // instance to inspect.
            var resources = await service.GetPaginated(new Pagination(page, pagesize), name);
            var firstScope = resources.Results.FirstOrDefault();

            var scopeResource = firstScope as IAuthorizationResource ?? new DuendeLightweightScope();

            var authorizationResult = await authorizationHandler.CanView(scopeResource);

            if (!authorizationResult.IsAuthorized)
            {
                audit.RecordUnauthorizedFailure(GalviZa.Manager.BusinessLogic.Constants.AuditActions.ActionGetAllScopes, AuditableResourceType.Scope, All, All);
                return Unauthorized(authorizationResult.FailureAdvice);
            }
            // A name filter becomes the audit identifier and name. Without a filter, the record
            // uses All under the ProtectedResource type.
            if (name != null)
            {
                audit.RecordSuccess(GalviZa.Manager.BusinessLogic.Constants.AuditActions.ActionGetAllScopes, AuditableResourceType.Scope, name, name,
                    new FormattedString("SuccessGetScopesByName", audit.GetResourceActor().DisplayName, name));
            }
            else
            {
                audit.RecordSuccess(GalviZa.Manager.BusinessLogic.Constants.AuditActions.ActionGetAllScopes, ProtectedResource, All, All,
                    new FormattedString("SuccessGetScopesByName", audit.GetResourceActor().DisplayName));
            }

            // The service's paging values are copied unchanged. The ordering by DisplayName
            // applies only to the items of this page, so page 2 of size 25 is sorted among its own
            // 25 entries.
            return Ok(new PagedResult<LightweightScope>
            {
                CurrentPage = resources.CurrentPage,
                IsSorted = resources.IsSorted,
                PageSize = resources.PageSize,
                TotalCount = resources.TotalCount,
                Results = resources.Results.OrderBy(o => o.DisplayName)
            });
        }
        /// <summary>
        /// The resource list and the client list each have their own page number and page size, so
        /// the two can be paged independently.
        /// </summary>
        public async Task<IActionResult> GetById(string id, int resourcePage = 1, int resourcePageSize = 10, int clientPage=1, int clientPageSize = 10)
        {
            var scope = await service.GetById(id);
            

            // Authorization runs before the null check. A caller without view permission therefore
            // gets 401 whether or not the id exists.
            var scopeResource = scope as IAuthorizationResource ?? new DuendeLightweightScope();

            var authorizationResult = await authorizationHandler.CanView(scopeResource);

            if (!authorizationResult.IsAuthorized)
            {
                audit.RecordUnauthorizedFailure(GalviZa.Manager.BusinessLogic.Constants.AuditActions.ActionGetByIdScope,
                    AuditableResourceType.Scope, id, "");
                return Unauthorized(authorizationResult.FailureAdvice);
            }

            // A missing scope is reported as 404 only after the authorization check has passed.
            if (scope == null)
            {
                audit.RecordFailure(GalviZa.Manager.BusinessLogic.Constants.AuditActions.ActionDeleteScope,
                    AuditableResourceType.Scope, "", "");
                return NotFound();
            }

            audit.RecordSuccess(GalviZa.Manager.BusinessLogic.Constants.AuditActions.ActionGetByIdScope, AuditableResourceType.Scope,
                id, scope.DisplayName, new FormattedString("SuccessGetByIdScopes", audit.GetResourceActor().DisplayName, scope.DisplayName));

            // The related resources and clients are looked up by the scope's Name, not by the id
            // argument.
            var resourcesPaged = await service.GetResourcesForScopePaginated(scope.Name,
                new Pagination(resourcePage, resourcePageSize));

            var clientsPaged = await service.GetClientsForScopePaginated(scope.Name,
                new Pagination(clientPage, clientPageSize));

            // Combines the scope with both paged lists into one DTO.
            var monkey = scope.ToDto(resourcesPaged, clientsPaged);

            return Ok(monkey);
        }
    }
}
