using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Duende.IdentityServer.EntityFramework.Entities;
using GalviZa.Manager.BusinessLogic.Interfaces;

namespace GalviZa.Manager.BusinessLogic.Logic.IdentityServer
{
  /// <summary>
  /// Repository methods only stage changes on the context; nothing is saved here, so the caller
  /// must save changes afterwards.
  /// </summary>
  public class ApiResourceRepository : IRepository<ApiResource, string>
  {
    private readonly AllConfigurationDbContext context;

    public ApiResourceRepository(AllConfigurationDbContext context)
    {
      this.context = context ?? throw new ArgumentNullException(nameof(context));
    }

    /// <summary>
    /// Add a entity to the repository
    /// </summary>
    /// <param name="entity"></param>
    /// <returns></returns>
    /// <exception cref="ArgumentNullException"></exception>
    public Task<IdentityResult> Add(ApiResource entity)
    {
      if (entity is null)
      {
        throw new ArgumentNullException(nameof(entity));
      }

      // Success is always returned; database errors show up only when the caller saves.
      context.ApiResources.Add(entity);
      
      return Task.FromResult(IdentityResult.Success);
    }

    /// <summary>
    /// Delete a entity from the repository
    /// </summary>
    /// <param name="entity"></param>
    /// <returns></returns>
    /// <exception cref="ArgumentNullException"></exception>
    public Task<IdentityResult> Delete(ApiResource entity)
    {
      if (entity is null)
      {
        throw new ArgumentNullException(nameof(entity));
      }

      context.ApiResources.Remove(entity);

      return Task.FromResult(IdentityResult.Success);
    }

    // Ensure the are no NRE's
    private void CheckNavigationProperties(List<ApiResource> apiResources)
    {
      foreach (var apiResource in apiResources)
      {
        CheckNavigationProperties(apiResource);
      }
    }

    // Ensure the are no NRE's
    private void CheckNavigationProperties(ApiResource apiResource)
    {
      if (apiResource is null)
      {
        return;
      }

      // Fills only collections still null, so ones the loads above filled are kept.
      apiResource.Scopes ??= new List<ApiResourceScope>();
      apiResource.Secrets ??= new List<ApiResourceSecret>();
      apiResource.UserClaims ??= new List<ApiResourceClaim>();
      apiResource.Properties ??= new List<ApiResourceProperty>();
    }
    
    /// <summary>
    /// Retrieve an unordered set of all entities.
    /// </summary>
    /// <returns>An unordered IEnumerable of all entities in the repository.</returns>
    public async Task<IEnumerable<ApiResource>> GetAll()
    {
      var query = context.ApiResources;

      var apiResources = await query.ToListAsync();

      // Runs after the list is fetched: the loads fill the navigation collections of the entities
      // already tracked by the context, so they must share that context and tracking must be on.
      await IncludeChildData(query);

      CheckNavigationProperties(apiResources);
      
      return apiResources;
    }


    /// <summary>
    /// Retrieve an entity with a given key from the repository
    /// </summary>
    /// <param name="key">The unique id for the entity</param>
    /// <returns>The entity or null if no entity exists with the key</returns>
    public async Task<ApiResource> GetByKey(string key)
    {
      var query = context.ApiResources;

      // A missing name gives null; the check below then returns at once without touching anything.
      var apiResource = await query.FirstOrDefaultAsync(x => x.Name == key);

      // Loads child rows for every API resource, not only the one found, since the same unfiltered
      // query is reused.
      await IncludeChildData(query);
      
      CheckNavigationProperties(apiResource);
      
      return apiResource;
    }

    private async Task IncludeChildData(IQueryable<ApiResource> query)
    {
      // Each collection is loaded by its own query, so four extra round trips per call.
      await query.Include(x => x.Scopes).LoadAsync();
      await query.Include(x => x.Secrets).LoadAsync();
      await query.Include(x => x.UserClaims).LoadAsync();
      await query.Include(x => x.Properties).LoadAsync();
    }

    /// <summary>
    /// Update an entity that already exists in the repository
    /// </summary>
    /// <param name="entity"></param>
    /// <returns></returns>
    /// <exception cref="ArgumentNullException"></exception>
    public Task<IdentityResult> Update(ApiResource entity)
    {
      if (entity is null)
      {
        throw new ArgumentNullException(nameof(entity));
      }

      // Attach then Update marks the whole graph as modified, so every column is written on save.
      context.ApiResources.Attach(entity);
      context.ApiResources.Update(entity);

      return Task.FromResult(IdentityResult.Success);
    }

    /// <summary>
    /// Total number of entities in the system.
    /// </summary>
    /// <returns></returns>
    public Task<int> Count()
    {
      // Counts in the database without loading entities.
      return context.ApiResources.CountAsync();
    }
  }
}
