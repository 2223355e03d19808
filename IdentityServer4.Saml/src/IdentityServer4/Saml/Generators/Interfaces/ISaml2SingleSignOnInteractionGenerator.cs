/*
 * Decides, from a validated SAML request, which interaction response the single sign-on flow
 * should produce.
 */
using System.Threading.Tasks;
using IdentityServer4.ResponseHandling;
using IdentityServer4.Saml.Validation.Models;

namespace IdentityServer4.Saml.Generators.Interfaces
{
    public interface ISaml2SingleSignOnInteractionGenerator
    {
        Task<InteractionResponse> ProcessInteractionAsync(ValidatedSamlMessage request);

    }
}
