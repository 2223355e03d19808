/*
 * Supplies an IAuthorizationScopes implementation to callers that need scope arrays.
 */
namespace GalviZa.Manager.Authorization;

public interface IAuthorizationScopesFactory
{
    IAuthorizationScopes GetScopesService();
}
