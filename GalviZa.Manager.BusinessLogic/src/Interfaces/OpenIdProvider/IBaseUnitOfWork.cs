using Microsoft.AspNetCore.Identity;

namespace GalviZa.Manager.BusinessLogic.Interfaces.OpenIdProvider;

/// <summary>
/// What every identity provider's unit of work offers: writing all tracked changes at once.
/// </summary>
public interface IBaseUnitOfWork
{
    Task<IdentityResult> Commit();
}
