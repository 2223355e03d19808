/*
 * Wraps an application-supplied delegate so that Saml2pAuthenticationPostConfigureOptions can run
 * it against the options first. A null options object or a null delegate makes AugmentOptions do
 * nothing.
 */
using System;

namespace Cydetra.AspNetCore.Authentication.Saml2p
{
    public class SamlPostConfigureOptionsAugmenter : ISamlPostConfigureOptionsAugmenter
    {
        public void AugmentOptions(Saml2pAuthenticationOptions options)
        {
            if (options != null)
            {
                augmenter?.Invoke(options);
            }
        }

        readonly Action<Saml2pAuthenticationOptions> augmenter;

        public SamlPostConfigureOptionsAugmenter(Action<Saml2pAuthenticationOptions> augmenter)
        {
            this.augmenter = augmenter;
        }
    }
}
