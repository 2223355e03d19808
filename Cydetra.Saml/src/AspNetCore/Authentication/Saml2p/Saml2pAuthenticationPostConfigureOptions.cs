/*
 * Fills in defaults and derived settings on Saml2pAuthenticationOptions after the application has
 * configured them. PostConfigure first lets an optional augmenter edit the options. It then
 * supplies a backchannel HttpClient and falls back from the sign-out scheme to the sign-in scheme.
 * When an IdP metadata address is set but no configuration manager is, it builds a
 * ConfigurationManager that loads IdpOptions over HTTP(S) or from a local file. The builder and
 * file-check methods are internal virtual so a derived class can replace them.
 */
using System;
using System.Net.Http;
using System.Text.Encodings.Web;
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Options;
using Microsoft.IdentityModel.Protocols;
using Cydetra.Saml.Configuration;
using Cydetra.Saml.Models;
using Cydetra.Saml.Parsers;

namespace Cydetra.AspNetCore.Authentication.Saml2p
{
    public class Saml2pAuthenticationPostConfigureOptions : IPostConfigureOptions<Saml2pAuthenticationOptions>
    {
        public Saml2pAuthenticationPostConfigureOptions(ISamlMetadataParser samlMetadataParser, ISamlPostConfigureOptionsAugmenter optionsAugmenter = default)
        {
            this.samlMetadataParser = samlMetadataParser;
            this.optionsAugmenter = optionsAugmenter;
        }

        public void PostConfigure(string name, Saml2pAuthenticationOptions options)
        {
            // The augmenter runs before every other step, so values it sets, such as a metadata
            // address or a backchannel, are seen by the checks below.
            optionsAugmenter?.AugmentOptions(options);

            // A client supplied by the application is left as it is. Only when none exists is one
            // built from BackchannelHttpHandler, or from a default handler, using the configured
            // timeout.
            if (options.Backchannel == null)
            {
                options.Backchannel = new HttpClient(options.BackchannelHttpHandler ?? new HttpClientHandler());
                options.Backchannel.DefaultRequestHeaders.UserAgent.ParseAdd("CYDETRA Saml2PAuthentication handler");
                options.Backchannel.Timeout = options.BackchannelTimeout;
                // Caps each buffered response at 10,485,760 bytes.
                options.Backchannel.MaxResponseContentBufferSize = 1024 * 1024 * 10; // 10 MB
            }

            if (string.IsNullOrWhiteSpace(options.SignOutScheme))
            {
                options.SignOutScheme = options.SignInScheme;
            }

            // An explicit IdentityProviderConfigurationManager always takes precedence. A null or
            // empty address builds no manager, which leaves IdentityProviderOptions to supply the
            // IdP settings.
            if (options.IdentityProviderConfigurationManager == null && !string.IsNullOrEmpty(options.IdentityProviderMetadataAddress))
            {
                var minimumRefreshIntervalTimeSpan = new TimeSpan(0, 5, 0); // Minutes
                // The interval must be at least five minutes, so 4:59 throws and 5:00 passes, and
                // the 12-hour default passes.
                if (options.IdentityProviderMetadataRefreshInterval < minimumRefreshIntervalTimeSpan)
                {
                    throw new InvalidOperationException($"The {nameof(options.IdentityProviderMetadataRefreshInterval)} must be more than {minimumRefreshIntervalTimeSpan.TotalMinutes} minutes.");
                }

                if (options.IdentityProviderMetadataAddress.StartsWith("http://", StringComparison.OrdinalIgnoreCase) ||
                    options.IdentityProviderMetadataAddress.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                {
                    if (options.IdentityProviderMetadataRequireHttps && !options.IdentityProviderMetadataAddress.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                    {
                        throw new InvalidOperationException($"The {nameof(options.IdentityProviderMetadataAddress)} must use HTTPS unless disabled for development by setting {nameof(options.IdentityProviderMetadataRequireHttps)}=false.");
                    }
                    
                    options.IdentityProviderConfigurationManager = CreateHttpConfigurationManager(options);
                }
                else if (CheckFileExists(options.IdentityProviderMetadataAddress))
                {
                    options.IdentityProviderConfigurationManager = CreateFileConfigurationManager(options);
                }
                else
                {
                    throw new InvalidOperationException($"The {nameof(options.IdentityProviderMetadataAddress)} must be a http/https URL or a local file that exists on disk.");
                }
            }
        }

        /// <summary>
        /// Fetches documents through options.Backchannel, so it relies on the client set above. The
        /// HttpDocumentRetriever applies the same HTTPS rule on each fetch. Documents are parsed
        /// into IdpOptions by samlMetadataParser together with the RequireValidMetadataSignature
        /// flag.
        /// </summary>
        internal virtual ConfigurationManager<IdpOptions> CreateHttpConfigurationManager(Saml2pAuthenticationOptions options)
        {
            var configurationManager = new ConfigurationManager<IdpOptions>(options.IdentityProviderMetadataAddress,
                new IdpOptionsRetriever(samlMetadataParser, options.RequireValidMetadataSignature), new HttpDocumentRetriever(options.Backchannel)
                {
                    RequireHttps = options.IdentityProviderMetadataRequireHttps
                })
            {
                AutomaticRefreshInterval = options.IdentityProviderMetadataRefreshInterval
            };
            return configurationManager;
        }

        /// <summary>
        /// Works like the HTTP variant but reads the document from disk, and the same refresh
        /// interval is applied.
        /// </summary>
        internal virtual ConfigurationManager<IdpOptions> CreateFileConfigurationManager(Saml2pAuthenticationOptions options)
        {
            var configurationManager = new ConfigurationManager<IdpOptions>(options.IdentityProviderMetadataAddress,
                new IdpOptionsRetriever(samlMetadataParser, options.RequireValidMetadataSignature), new FileDocumentRetriever())
            {
                AutomaticRefreshInterval = options.IdentityProviderMetadataRefreshInterval
            };
            return configurationManager;
        }

        /// <summary>
        /// Kept virtual so a derived class can decide whether a path counts as an existing file.
        /// </summary>
        internal virtual bool CheckFileExists(string fileName) => System.IO.File.Exists(fileName);

        private readonly ISamlMetadataParser samlMetadataParser;
        private readonly ISamlPostConfigureOptionsAugmenter optionsAugmenter;
    }
}
