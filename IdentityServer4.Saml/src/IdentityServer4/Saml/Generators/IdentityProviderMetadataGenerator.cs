/*
 * Builds this identity provider's SAML 2.0 metadata as an entity descriptor. GenerateMetadata
 * checks both arguments, gets the current signing credentials from the key material service, and
 * requires their key to carry an X.509 certificate. That certificate goes into the entity
 * descriptor made by GenerateEntityDescriptor, along with any configured metadata options. It also
 * goes into the IdP single sign-on role that GetIdpDescriptor builds and appends. The role lists
 * four NameID formats and its endpoints under baseUrl and the configured SAML endpoint path.
 */
using Microsoft.IdentityModel.Tokens;

using Cydetra.IdentityModel.Metadata;

using IdentityServer4.Saml.Configuration;
using IdentityServer4.Saml.Generators.Interfaces;
using IdentityServer4.Saml.Models;

using IdentityServer4.Services;

using System;
using System.Threading.Tasks;

namespace IdentityServer4.Saml.Generators
{
    public class IdentityProviderMetadataGenerator : BaseMetadataGenerator, IIdentityProviderMetadataGenerator
    {
        private readonly SamlIdpOptions idpOptions;
        private readonly IKeyMaterialService keys;

        public IdentityProviderMetadataGenerator(SamlIdpOptions idpOptions, IKeyMaterialService keys)
        {
            this.idpOptions = idpOptions;
            this.keys = keys ?? throw new ArgumentNullException(nameof(keys));
        }
            
        public async Task<Saml2EntityDescriptor> GenerateMetadata(string baseUrl, string issuerUri)
        {
            if (string.IsNullOrWhiteSpace(baseUrl))
            {
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(baseUrl));
            }

            if (string.IsNullOrWhiteSpace(issuerUri))
            {
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(issuerUri));
            }
            
            var credentials = await keys.GetSigningCredentialsAsync();
            // A missing credential and a key of any type other than X509SecurityKey both become
            // null here, so metadata is only produced when the signing key carries a certificate
            // to publish.
            var securityKey = credentials?.Key as X509SecurityKey;
            if (securityKey == null)
            {
                throw new NullReferenceException("Signing keys missing");
            }
            
            var cert = securityKey.Certificate;
            var entityDescriptor = GenerateEntityDescriptor(issuerUri, cert, idpOptions?.Metadata);

            entityDescriptor.RoleDescriptors.Add(GetIdpDescriptor(baseUrl, cert));

            return entityDescriptor;
        }

        private IdentityProviderSingleSignOnDescriptor GetIdpDescriptor(string baseUrl, System.Security.Cryptography.X509Certificates.X509Certificate2 cert)
        {
            var idpDescriptor = new IdentityProviderSingleSignOnDescriptor();
            // The flag is only set when the option is on; otherwise the descriptor keeps its own
            // default.
            if (idpOptions.WantAuthenticationRequestsSigned)
            {
                idpDescriptor.WantAuthenticationRequestsSigned = true;
            }

            // The certificate read in GenerateMetadata is published as the signing key, so service
            // providers can check responses signed with it.
            idpDescriptor.Keys.Add(GetSigningKeyDescriptor(cert));
            idpDescriptor.NameIdentifierFormats.Add(new Uri("urn:oasis:names:tc:SAML:1.1:nameid-format:unspecified"));
            idpDescriptor.NameIdentifierFormats.Add(new Uri("urn:oasis:names:tc:SAML:2.0:nameid-format:transient"));
            idpDescriptor.NameIdentifierFormats.Add(new Uri("urn:oasis:names:tc:SAML:2.0:nameid-format:persistent"));
            idpDescriptor.NameIdentifierFormats.Add(new Uri("urn:oasis:names:tc:SAML:1.1:nameid-format:emailAddress"));
            idpDescriptor.ProtocolsSupported.Add(new Uri("urn:oasis:names:tc:SAML:2.0:protocol"));
            // Endpoints are plain string joins: baseUrl X with SamlEndpoint Y gives X/Y/sso, so a
            // trailing slash on baseUrl gives a double slash. SSO is offered for both the Redirect
            // and POST bindings at the same URL.
            idpDescriptor.SingleSignOnServices.Add(new ProtocolEndpoint(new Uri("urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Redirect"), new Uri($"{baseUrl}/{idpOptions.SamlEndpoint}/sso")));
            idpDescriptor.SingleSignOnServices.Add(new ProtocolEndpoint(new Uri("urn:oasis:names:tc:SAML:2.0:bindings:HTTP-POST"), new Uri($"{baseUrl}/{idpOptions.SamlEndpoint}/sso")));
            // Single logout is advertised for the Redirect binding only, at X/Y/slo.
            idpDescriptor.SingleLogoutServices.Add(new ProtocolEndpoint(new Uri("urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Redirect"), new Uri($"{baseUrl}/{idpOptions.SamlEndpoint}/slo")));
            return idpDescriptor;
        }
    }
}
