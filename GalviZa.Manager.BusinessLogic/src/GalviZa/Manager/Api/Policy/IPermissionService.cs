using System.Threading.Tasks;
using GalviZa.Manager.BusinessLogic.Dtos;
using Cydetra.Enforcer.Definitions;

namespace GalviZa.Manager.Api.Policy;

/// <summary>
/// Supplies the permission set of the current user to callers.
/// </summary>
public partial interface IPermissionService
{
    /// <summary>
    /// Returns the permissions for the logged in user
    /// </summary>
    Task<UserPermissions> GetUserPermissions();
}
