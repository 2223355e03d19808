/*
 * Fills in defaults after user configuration of Saml2pAuthenticationOptions. It first creates a
 * backchannel HttpClient when none was supplied. Then, if a metadata address is set and no
 * configuration manager exists, it builds one that downloads and parses the identity provider
 * metadata. The order matters because that configuration manager's document retriever is given the
 * backchannel prepared in the first step.
 */
using IdentityServer4.Saml.Parsers.Interfaces;
using Microsoft.Extensions.Options;
using System;
using System.Net.Http;
using IdentityServer4.Saml.Configuration;
using Microsoft.IdentityModel.Protocols;

namespace Cydetra.AspNetCore.Authentication.Saml2p
{
    public class Saml2pAuthenticationPostConfigureOptions : IPostConfigureOptions<Saml2pAuthenticationOptions>
    {
        private readonly ISamlMetadataParser samlMetadataParser;

        public Saml2pAuthenticationPostConfigureOptions(ISamlMetadataParser samlMetadataParser)
        {
            this.samlMetadataParser = samlMetadataParser;
        }

        public void PostConfigure(string name, Saml2pAuthenticationOptions options)
        {
            if (options.Backchannel == null)
            {
                options.Backchannel = new HttpClient(options.BackchannelHttpHandler ?? new HttpClientHandler());
                options.Backchannel.DefaultRequestHeaders.UserAgent.ParseAdd("CYDETRA Saml2PAuthentication handler");
                options.Backchannel.Timeout = options.BackchannelTimeout;
                // 1024 * 1024 * 10 = 10,485,760 bytes; a metadata response larger than this fails
                // when the client buffers it.
                options.Backchannel.MaxResponseContentBufferSize = 1024 * 1024 * 10; // 10MB
            }

            if (options.IdentityProviderConfigurationManager == null
                && !string.IsNullOrEmpty(options.IdentityProviderMetadataAddress))
            {
                if (options.IdentityProviderMetadataRequireHttps
                    && !options.IdentityProviderMetadataAddress.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                {
                    throw new InvalidOperationException(
                        "The IdentityProviderMetadataAddress must use HTTPS unless disabled for development by setting IdentityProviderMetadataRequireHttps=false.");
                }
                options.IdentityProviderConfigurationManager = new ConfigurationManager<IdpOptions>(options.IdentityProviderMetadataAddress, new IdpOptionsRetriever(samlMetadataParser), new HttpDocumentRetriever(options.Backchannel) { RequireHttps = options.IdentityProviderMetadataRequireHttps });
            }
        }
    }
}
