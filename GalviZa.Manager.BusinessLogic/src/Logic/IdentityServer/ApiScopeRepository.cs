using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Duende.IdentityServer.EntityFramework.Entities;
using GalviZa.Manager.BusinessLogic.Interfaces;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;

namespace GalviZa.Manager.BusinessLogic.Logic.IdentityServer
{
  /// <summary>
  /// Same staging rule as the resource repository: changes reach the database only when the caller
  /// saves the context.
  /// </summary>
  public class ApiScopeRepository : IRepository<ApiScope, string>
  {
    private readonly AllConfigurationDbContext context;

    public ApiScopeRepository(AllConfigurationDbContext context)
    {
      this.context = context ?? throw new ArgumentNullException(nameof(context));
    }
    
    /// <summary>
    /// Add a entity to the repository
    /// </summary>
    /// <param name="entity"></param>
    /// <returns></returns>
    /// <exception cref="ArgumentNullException"></exception>
    public Task<IdentityResult> Add(ApiScope entity)
    {
      if (entity is null)
      {
        throw new ArgumentNullException(nameof(entity));
      }

      context.ApiScopes.Add(entity);
      
      return Task.FromResult(IdentityResult.Success);
    }

    /// <summary>
    /// Delete a entity from the repository
    /// </summary>
    /// <param name="entity"></param>
    /// <returns></returns>
    /// <exception cref="ArgumentNullException"></exception>
    public Task<IdentityResult> Delete(ApiScope entity)
    {
      if (entity is null)
      {
        throw new ArgumentNullException(nameof(entity));
      }

      context.ApiScopes.Remove(entity);

      return Task.FromResult(IdentityResult.Success);
    }

    /// <summary>
    /// Retrieve an unordered set of all entities.
    /// </summary>
    /// <returns>An unordered IEnumerable of all entities in the repository.</returns>
    public async Task<IEnumerable<ApiScope>> GetAll()
    {
      // Unlike the resource repository, children load eagerly in the same query, so no null check
      // of collections is done.
      var apiScopes = await context.ApiScopes.Include(x => x.UserClaims).Include(x => x.Properties).ToListAsync();

      return apiScopes;
    }


    /// <summary>
    /// Retrieve an entity with a given key from the repository
    /// </summary>
    /// <param name="key">The unique id for the entity</param>
    /// <returns>The entity or null if no entity exists with the key</returns>
    public Task<ApiScope> GetByKey(string key)
    {
      // A blank key throws here, while a key with no match gives null from the query.
      if (String.IsNullOrWhiteSpace(key))
      {
        throw new ArgumentException("Value cannot be null or whitespace.", nameof(key));
      }

      // The task is returned unawaited, so the query runs after this method returns and errors
      // surface in the caller's await.
      var apiScope =  context.ApiScopes.Include(x => x.UserClaims).Include(x => x.Properties).FirstOrDefaultAsync(x => x.Name == key);

      return apiScope;
    }

    /// <summary>
    /// Update an entity that already exists in the repository
    /// </summary>
    /// <param name="entity"></param>
    /// <returns></returns>
    /// <exception cref="ArgumentNullException"></exception>
    public Task<IdentityResult> Update(ApiScope entity)
    {
      if (entity is null)
      {
        throw new ArgumentNullException(nameof(entity));
      }

      // Attach then Update marks all fields modified; the entity must not already be tracked under
      // another instance with the same key.
      context.ApiScopes.Attach(entity);
      context.ApiScopes.Update(entity);

      return Task.FromResult(IdentityResult.Success);
    }

    /// <summary>
    /// Total number of entities in the system.
    /// </summary>
    /// <returns></returns>
    public Task<int> Count()
    {
      return context.ApiScopes.CountAsync();
    }
  }
}
