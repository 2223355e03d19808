/*
 * Storage contract for dynamic authentication schemes, addressed by scheme name, with a validity
 * check and add, update and delete operations.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using GalviZa.Manager.BusinessLogic.Shared.Models;

namespace AdminUI.Features.DynamicAuthentication;

public interface IDynamicAuthStore
{
    public Task<bool> IsValid();
    public Task<DynamicAuthenticationModel> GetByScheme(string scheme);
    /// <summary>
    /// Returns the overall TotalCount beside one page of Results, filtered by scheme and optional
    /// filters.
    /// </summary>
    public Task<(int TotalCount, IEnumerable<DynamicAuthenticationModel> Results)> Get(Pagination pagination, string scheme, string? filters = null);
    Task<DynamicAuthenticationModel> Add(DynamicAuthenticationModel dynamicAuthModel);
    Task<DynamicAuthenticationModel> Update(DynamicAuthenticationModel dynamicAuthModel);
    Task Delete(string scheme);
}
