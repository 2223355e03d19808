/*
 * Renders an outgoing message either as a redirect-binding query string or as POST-binding HTML.
 */
using IdentityServer4.Saml.Services.Models;
using System.Threading.Tasks;

namespace IdentityServer4.Saml.Services.Interfaces
{
    public interface ISamlBindingService
    {
        Task<string> CreateRedirectBindingQueryString(RedirectBindingRequest request);

        Task<string> CreatePostBindingHtml(PostBindingRequest request);
    }
}
