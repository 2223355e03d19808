using GalviZa.Manager.BusinessLogic.Entities.Services;
using Microsoft.AspNetCore.Identity;

namespace GalviZa.Manager.BusinessLogic.Interfaces.Services;

/// <summary>
/// The grants (consents and tokens) that the token server holds for a user.
/// </summary>
public interface IGrantService
{
    /// <summary>
    /// Removes every grant of the subject, for all clients.
    /// </summary>
    Task<IdentityResult> RevokeAll(string subject);

    /// <summary>
    /// Removes the subject's grants to one client only.
    /// </summary>
    Task<IdentityResult> RevokeClient(string subject, string clientId);

    /// <summary>
    /// One consent per client that the subject holds an unexpired grant for.
    /// </summary>
    Task<IList<Consent>> GetConsentForSubject(string subject);
}
