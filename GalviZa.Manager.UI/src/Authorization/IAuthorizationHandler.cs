using System.Threading.Tasks;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Interfaces;

namespace GalviZa.Manager.Authorization;

/// <summary>
/// Permission checks per operation on a resource; each returns a result rather than throwing.
/// </summary>
public interface IAuthorizationHandler
{
    /// <summary>
    /// Create, view, update and delete are checked separately, so holding one does not imply
    /// another.
    /// </summary>
    Task<IAuthorizationResult> CanCreate(IAuthorizationResource resource);
    Task<IAuthorizationResult> CanView(IAuthorizationResource resource);
    Task<IAuthorizationResult> CanUpdate(IAuthorizationResource resource);
    Task<IAuthorizationResult> CanDelete(IAuthorizationResource resource);

    /// <summary>
    /// Check the clients SCC claim can be applied to the client container
    /// </summary>
    Task<IAuthorizationResult> CanApplyClaim(IAuthorizationResource container, ClaimDto claim);

}
