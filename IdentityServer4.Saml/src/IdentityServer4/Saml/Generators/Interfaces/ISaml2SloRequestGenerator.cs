/*
 * Creates single-logout requests for a subject, addressed from an issuer entity ID to a
 * destination URI, in either redirect or POST binding form.
 */
using IdentityServer4.Saml.Generators.Models;
using Cydetra.IdentityModel.Metadata;
using System;
using System.Threading.Tasks;

namespace IdentityServer4.Saml.Generators.Interfaces
{
    public interface ISaml2SloRequestGenerator
    {
        Task<GeneratedRedirectMessage> CreateRedirectBindingRequestAsync(EntityId issuer, Uri destination, string subject);

        Task<GeneratedPostMessage> CreatePostBindingRequestAsync(EntityId issuer, Uri destination, string subject);
    }
}
