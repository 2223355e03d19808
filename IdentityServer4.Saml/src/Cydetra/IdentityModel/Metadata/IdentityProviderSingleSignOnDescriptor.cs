/*
 * Adds identity-provider metadata to the single sign-on descriptor: whether requests must be
 * signed, the sign-on service endpoints, and the supported attributes. The last two start empty
 * and are get-only.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.IdentityModel.Tokens.Saml2;

namespace Cydetra.IdentityModel.Metadata
{
    public class IdentityProviderSingleSignOnDescriptor : SingleSignOnDescriptor
    {
        public bool WantAuthenticationRequestsSigned { get; set; }

        public ICollection<ProtocolEndpoint> SingleSignOnServices { get; } = new Collection<ProtocolEndpoint>();

        public ICollection<Saml2Attribute> SupportedAttributes { get; } = new Collection<Saml2Attribute>();
    }
}
