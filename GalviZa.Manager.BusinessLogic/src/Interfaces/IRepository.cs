using Microsoft.AspNetCore.Identity;

namespace GalviZa.Manager.BusinessLogic.Interfaces;

/// <summary>
/// A store of one kind of entity, found by its key.
/// </summary>
public interface IRepository<TEntity, in TKey>
{
    Task<IdentityResult> Add(TEntity entity);
    Task<int> Count();
    Task<IdentityResult> Delete(TEntity entity);
    Task<IEnumerable<TEntity>> GetAll();
    Task<TEntity> GetByKey(TKey key);
    Task<IdentityResult> Update(TEntity entity);
}
