/*
 * Declares a generic factory that builds a T from a SamlSpOptions instance, so per-provider
 * objects can be created from configuration.
 */
using Cydetra.Saml.Configuration;

namespace Cydetra.AspNetCore.Authentication.Saml2p.Factories
{
    public interface ISamlFactory<T>
    {
        T Create(SamlSpOptions options);
    }
}
