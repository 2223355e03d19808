/*
 * Declares how to obtain arrays of scope names for admin access, and for create, view, update and
 * delete on a given authorization resource.
 */
using GalviZa.Manager.BusinessLogic.Interfaces;

namespace GalviZa.Manager.Authorization;

public interface IAuthorizationScopes
{
    string[] GetAdminScope();
    string[] GetCreateScopes(IAuthorizationResource resource);
    string[] GetViewScopes(IAuthorizationResource resource);
    string[] GetUpdateScopes(IAuthorizationResource resource);
    string[] GetDeleteScopes(IAuthorizationResource resource);
}
