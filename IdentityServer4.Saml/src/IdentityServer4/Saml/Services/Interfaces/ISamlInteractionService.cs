/*
 * Front-end API for login and logout pages. It fetches stored SSO or logout request contexts by
 * ID, gives logout completion and sign-out frame URLs, and drives IdP-initiated SSO. For
 * IdP-initiated SSO, the listed providers supply the ID for CreateIdpInitiatedSsoResponse. Its
 * result is then passed to ExecuteIdpInitiatedSso, which writes it to the HTTP context.
 */
using IdentityServer4.Models;
using IdentityServer4.Saml.Generators.Models;
using IdentityServer4.Saml.Models;
using IdentityServer4.Saml.Validation.Models;
using Microsoft.AspNetCore.Http;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace IdentityServer4.Saml.Services.Interfaces
{
    public interface ISamlInteractionService
    {
        Task<ValidatedSamlMessage> GetRequestContext(string requestId);

        Task<ValidatedSamlMessage> GetLogoutContextAsync(string requestId);

        Task<string> GetLogoutCompletionUrl(string requestid);

        Task<string> GetSamlSignOutFrameUrl(string logoutId, LogoutRequest request);

        Task<IEnumerable<ServiceProvider>> GetIdpInitiatedSsoCompatibleServiceProviders();

        /// <summary>
        /// Builds, but does not send, an unsolicited response for one service provider.
        /// </summary>
        Task<GeneratedMessage> CreateIdpInitiatedSsoResponse(string serviceProviderId);

        Task ExecuteIdpInitiatedSso(HttpContext context, GeneratedMessage response);
    }
}
