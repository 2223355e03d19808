/*
 * Serves read-only scope queries, each opening and disposing its own unit of work. The paged
 * methods take a pair of total count and items from the repository. They wrap it in a PagedResult
 * built from the caller's pagination and flag it as sorted.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Interfaces.IdentityServer;
using GalviZa.Manager.BusinessLogic.Interfaces.Services;
using GalviZa.Manager.BusinessLogic.Shared.Models;

namespace GalviZa.Manager.BusinessLogic.Logic.Services
{
    public class ScopesService : IScopesService
    {
        private readonly IUnitOfWorkFactory uowf;

        public ScopesService(IUnitOfWorkFactory uowf)
        {
            this.uowf = uowf ?? throw new System.ArgumentNullException(nameof(uowf));
        }
        public async Task<List<LightweightScope>> GetAll()
        {
            using var uow = uowf.Create();
            
            var scopes =  await uow.ScopesRepository.GetAll();
            // The list is built before the unit of work is disposed at the end of the method.
            return scopes.ToList();
        }

        public async Task<PagedResult<LightweightScope>> GetPaginated(Pagination pagination, string toMatch = null)
        {
            // A null pagination throws ArgumentNullException without a parameter name. toMatch may
            // be null and is passed straight to the repository.
            if (pagination == null) throw new System.ArgumentNullException();
            using var uow = uowf.Create();
            var (totalCount, results) = await uow.ScopesRepository.FindScopes(pagination, toMatch);
            // TotalCount and Results come from the repository's tuple, while the paging settings
            // come from the pagination object given to the constructor.
            return new PagedResult<LightweightScope>(pagination)
            {
                TotalCount = totalCount,
                Results = results,
                IsSorted = true
            };
        }

        public async Task<LightweightScope> GetById(string id)
        {
            if (string.IsNullOrWhiteSpace(id))
            {
                // A null, empty or whitespace id is rejected before any unit of work is opened.
                throw new System.ArgumentException("Value cannot be null or whitespace.", nameof(id));
            }

            using var uow = uowf.Create();
            return await uow.ScopesRepository.GetById(id);
        }

        public async Task<PagedResult<DuendeLightweightApiResource>> GetResourcesForScopePaginated(string scopeName, Pagination pagination)
        {
            // Unlike GetPaginated, neither scopeName nor pagination is checked here; both go to
            // the repository as given.
            using var uow = uowf.Create();
            var (totalCount, apiResources) = await uow.ScopesRepository.GetResourcesForScopePaginated(scopeName, pagination);
            return new PagedResult<DuendeLightweightApiResource>(pagination)
            {
                TotalCount = totalCount,
                Results = apiResources,
                IsSorted = true
            };
        }

        public async Task<PagedResult<DuendeLightweightClient>> GetClientsForScopePaginated(string scopeName, Pagination pagination)
        {
            using var uow = uowf.Create();
            // This mirrors GetResourcesForScopePaginated but returns clients instead of API
            // resources.
            var (totalCount, clients) = await uow.ScopesRepository.GetClientsForScopePaginated(scopeName, pagination);
            return new PagedResult<DuendeLightweightClient>(pagination)
            {
                TotalCount = totalCount,
                Results = clients,
                IsSorted = true
            };
        }
    }
}
