/*
 * Adds no behaviour of its own: it passes the context accessor, SP options and inner validator to
 * Saml2AuthenticationResponseValidator and inherits its validation.
 */
using IdentityServer4.Saml.Configuration;
using IdentityServer4.Saml.Validation.Interfaces;
using Microsoft.AspNetCore.Http;

namespace IdentityServer4.Saml.Validation.Validators
{
    class Saml2ResponseValidator : Saml2AuthenticationResponseValidator
    {
        public Saml2ResponseValidator(IHttpContextAccessor contextAccessor, SamlSpOptions options, IValidator validator) : base(contextAccessor, options, validator)
        {
        }
    }
}
