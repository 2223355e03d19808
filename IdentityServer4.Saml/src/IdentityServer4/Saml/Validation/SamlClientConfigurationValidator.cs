/*
 * Wraps another client configuration validator and skips it for clients whose ProtocolType is
 * "saml2p", delegating every other client.
 */
using System.Threading.Tasks;
using IdentityServer4.Validation;

namespace IdentityServer4.Saml.Validation
{
    public class SamlClientConfigurationValidator : IClientConfigurationValidator
    {
        private readonly IClientConfigurationValidator inner;

        public SamlClientConfigurationValidator(IClientConfigurationValidator inner)
        {
            this.inner = inner;
        }

        public async Task ValidateAsync(ClientConfigurationValidationContext context)
        {
            // The comparison is ordinal and case-sensitive, so "SAML2P" would still be validated
            // by the inner validator.
            if (context.Client.ProtocolType != "saml2p")
            {
                await inner.ValidateAsync(context);
            }
        }
    }
}
