/*
 * Hook that receives a built SSO response together with the validated request and returns the
 * response to use.
 */
using System.Threading.Tasks;
using IdentityServer4.Saml.Models;
using IdentityServer4.Saml.Validation.Models;

namespace IdentityServer4.Saml.Generators.Interfaces
{
    public interface ICustomSaml2SingleSignOnGenerator
    {
        Task<Saml2Response> CreateResponseAsync(
            Saml2Response response,
            ValidatedSamlMessage request);
    }
}
