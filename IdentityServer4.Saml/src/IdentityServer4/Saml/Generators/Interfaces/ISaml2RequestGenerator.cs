/*
 * Creates SAML requests from an issuer entity ID and a destination URI, either as a
 * redirect-binding message or as a POST-binding message.
 */
using IdentityServer4.Saml.Generators.Models;
using Cydetra.IdentityModel.Metadata;
using System;
using System.Threading.Tasks;

namespace IdentityServer4.Saml.Generators.Interfaces
{
    public interface ISaml2RequestGenerator
    {
        Task<GeneratedRedirectMessage> CreateRedirectBindingRequestAsync(EntityId issuer, Uri destination);

        Task<GeneratedPostMessage> CreatePostBindingRequestAsync(EntityId issuer, Uri destination);
    }
}
