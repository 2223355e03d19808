/*
 * Creates the SAML response for a validated request, either as a redirect-binding message or as a
 * POST-binding message, stamped with the given issuer URI.
 */
using IdentityServer4.Saml.Generators.Models;
using IdentityServer4.Saml.Validation.Models;
using System.Threading.Tasks;

namespace IdentityServer4.Saml.Generators.Interfaces
{
    public interface ISaml2ResponseGenerator
    {
        Task<GeneratedRedirectMessage> CreateRedirectBindingResponseAsync(
            ValidatedSamlMessage request, string issuerUri);

        Task<GeneratedPostMessage> CreatePostBindingResponseAsync(
            ValidatedSamlMessage request, string issuerUri);
    }
}
