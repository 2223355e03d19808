/*
 * Builds identity provider metadata from a base URL and the issuer URI.
 */
using System.Threading.Tasks;
using IdentityServer4.Saml.Models;

namespace IdentityServer4.Saml.Generators.Interfaces
{
    public interface IIdentityProviderMetadataGenerator
    {
        Task<Saml2EntityDescriptor> GenerateMetadata(
            string baseUrl,
            string issuerUri);
    }
}
