/*
 * Produces service provider metadata without any arguments.
 */
using IdentityServer4.Saml.Models;
using System.Threading.Tasks;

namespace IdentityServer4.Saml.Generators.Interfaces
{
    public interface IServiceProviderMetadataGenerator
    {
        Task<Saml2EntityDescriptor> GenerateMetadata();
    }
}
