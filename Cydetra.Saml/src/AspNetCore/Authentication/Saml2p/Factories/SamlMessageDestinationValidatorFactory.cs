/*
 * Creates a destination validator for the given SP options around the injected HttpContext
 * accessor; the validator factories below call it to get one for their own options.
 */
using Microsoft.AspNetCore.Http;
using Cydetra.Saml.Configuration;
using Cydetra.Saml.Validation;

namespace Cydetra.AspNetCore.Authentication.Saml2p.Factories;

public class SamlMessageDestinationValidatorFactory : ISamlFactory<ISamlMessageDestinationValidator>
{
	private readonly IHttpContextAccessor httpContextAccessor;

	public SamlMessageDestinationValidatorFactory(IHttpContextAccessor httpContextAccessor)
	{
		this.httpContextAccessor = httpContextAccessor ?? throw new ArgumentNullException(nameof(httpContextAccessor));
	}

	public ISamlMessageDestinationValidator Create(SamlSpOptions options)
	{
		return new SamlSpMessageDestinationValidator(httpContextAccessor, options);
	}
}
