using Microsoft.AspNetCore.Identity;

namespace GalviZa.Manager.BusinessLogic.Interfaces.Services;

/// <summary>
/// The clients that the console keeps for its own use (the webhook client): created, given scopes
/// and deleted by client id.
/// </summary>
public interface ISharedClientService
{
    Task<IdentityResult> Create(SharedClientModel clientModel);
    Task<IdentityResult> Delete(string clientId);
    Task<IdentityResult> UpdateScopes(string clientId, string[] scopes);
    Task<List<string>> GetScopes(string clientId);
}
