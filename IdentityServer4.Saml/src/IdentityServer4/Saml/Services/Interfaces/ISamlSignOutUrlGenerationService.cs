/*
 * Builds the list of single-logout requests for the logout identified by logoutId.
 */
using IdentityServer4.Saml.Services.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace IdentityServer4.Saml.Services.Interfaces
{
    public interface ISamlSignOutUrlGenerationService
    {
        Task<IList<SingleSignOutRequest>> GenerateSloUrls(string logoutId);
    }
}
