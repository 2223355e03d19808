using System.Security.Cryptography.X509Certificates;
using Microsoft.AspNetCore.Http;
using Microsoft.IdentityModel.Xml;
using Cydetra.IdentityModel.Metadata;
using Cydetra.Saml.Configuration;
using Cydetra.Saml.Models;
using Cydetra.Saml.Stores;

namespace Cydetra.Saml.Generators;

/// <summary>
/// Describes this service provider: its keys, its assertion consumer service (POST and
/// redirect), and its logout and artifact resolution services when their paths are set.
/// </summary>
public class ServiceProviderMetadataGenerator : BaseMetadataGenerator, IServiceProviderMetadataGenerator
{
    private readonly IHttpContextAccessor contextAccessor;
    private readonly ISamlSigningCertificateStore signingCertificateStore;
    private readonly SamlSpOptions options;

    public ServiceProviderMetadataGenerator(IHttpContextAccessor contextAccessor, ISamlSigningCertificateStore signingCertificateStore, SamlSpOptions options)
    {
        this.contextAccessor = contextAccessor ?? throw new ArgumentNullException(nameof(contextAccessor));
        this.signingCertificateStore = signingCertificateStore ?? throw new ArgumentNullException(nameof(signingCertificateStore));
        this.options = options ?? throw new ArgumentNullException(nameof(options));
    }

    public async Task<SamlEntityDescriptor> GenerateMetadata()
    {
        var signingCertificate = await signingCertificateStore.GetSigningCertificate();
        // Default metadata options are used when none are configured.
        var entityDescriptor = GenerateEntityDescriptor(options.EntityId, signingCertificate, options.MetadataOptions ?? new ServiceProviderMetadataOptions());

        var descriptor = new ServiceProviderSingleSignOnDescriptor
        {
            AuthenticationRequestsSigned = options.AuthenticationRequestsSigned,
            WantAssertionsSigned = options.WantAssertionsSigned
        };

        // Without a signing certificate, the descriptor lists no signing key but is still
        // produced.
        if (signingCertificate != null)
        {
            descriptor.Keys.Add(new KeyDescriptor(new KeyInfo(signingCertificate)) { Use = KeyType.Signing });
        }

        if (options.EncryptionCertificate != null)
        {
            descriptor.Keys.Add(new KeyDescriptor(new KeyInfo(options.EncryptionCertificate)) { Use = KeyType.Encryption });
        }

        descriptor.ProtocolsSupported.Add(new Uri("urn:oasis:names:tc:SAML:2.0:protocol"));

        var context = contextAccessor.HttpContext;
        var acs = new Uri(options.GetSamlSpAcsEndpoint(context));
        // Both bindings share one address. AttributeConsumingServiceIndex in an AuthnRequest picks
        // among these: 1 for POST, 2 for redirect. Adding a duplicate index throws.
        descriptor.AssertionConsumerServices.Add(1, new IndexedEndpoint(1, new Uri(SamlBindings.HttpPost), acs));
        descriptor.AssertionConsumerServices.Add(2, new IndexedEndpoint(2, new Uri(SamlBindings.HttpRedirect), acs));

        // Single logout is advertised only when its path is set, with POST and redirect at one
        // address and no SOAP endpoint.
        if (options.SloPath.HasValue)
        {
            var slo = new Uri(options.GetSamlSloEndpoint(context));
            descriptor.SingleLogoutServices.Add(new ProtocolEndpoint(new Uri(SamlBindings.HttpPost), slo));
            descriptor.SingleLogoutServices.Add(new ProtocolEndpoint(new Uri(SamlBindings.HttpRedirect), slo));
        }

        if (options.ArsPath.HasValue)
        {
            // The single artifact resolution service takes index 0 and the SOAP binding.
            descriptor.ArtifactResolutionServices.Add(0, new IndexedEndpoint(0, new Uri(SamlBindings.Soap), new Uri(options.GetSamlArsEndpoint(context))));
        }

        entityDescriptor.RoleDescriptors.Add(descriptor);
        return entityDescriptor;
    }
}
