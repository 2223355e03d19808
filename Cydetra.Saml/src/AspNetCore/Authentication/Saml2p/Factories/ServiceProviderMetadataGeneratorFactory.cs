/*
 * Creates a metadata generator for the given SP options, pairing the injected HttpContext accessor
 * with a signing certificate store built on each call from the options' keys.
 */
using Microsoft.AspNetCore.Http;
using Cydetra.Saml.Configuration;
using Cydetra.Saml.Generators;
using Cydetra.Saml.Services;
using Cydetra.Saml.Stores;

namespace Cydetra.AspNetCore.Authentication.Saml2p.Factories;

public class ServiceProviderMetadataGeneratorFactory : ISamlFactory<IServiceProviderMetadataGenerator>
{
	private readonly IHttpContextAccessor contextAccessor;

	public ServiceProviderMetadataGeneratorFactory(IHttpContextAccessor contextAccessor)
	{
		this.contextAccessor = contextAccessor ?? throw new ArgumentNullException(nameof(contextAccessor));
	}

	public IServiceProviderMetadataGenerator Create(SamlSpOptions options)
	{
		// Built per call so the metadata reflects the certificates of these options.
		var signingCertificateStore = new SamlSigningCertificateStore(new SamlOptionsKeyService(options));
		return new ServiceProviderMetadataGenerator(contextAccessor, signingCertificateStore, options);
	}
}
