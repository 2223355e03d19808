/*
 * A decorator that, after the wrapped validator succeeds, requires a SAML response assertion with
 * exactly one authentication statement. When the options request an authentication context, it
 * also checks that statement's context class reference. Exact comparison is done inline, and every
 * other comparison mode is delegated to the configurable ContextClassReferenceValidator. An error
 * from the wrapped validator is returned unchanged, with no further checks.
 */
using Microsoft.IdentityModel.Tokens.Saml2;
using Cydetra.Saml.Configuration;
using Cydetra.Saml.Exceptions;
using Cydetra.Saml.Models;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Cydetra.Saml.Validation.Validators
{
    internal class AssertionAuthStatementValidator : ValidatorDecorator
    {
        private readonly SamlSpOptions options;

        public AssertionAuthStatementValidator(SamlSpOptions options,
                                               IValidator validator)
            : base(validator)
        {
            this.options = options ?? throw new ArgumentNullException(nameof(options));
        }

        public override async Task<SamlValidationResult> Validate()
        {
            var result = await base.Validate();

            if (result.IsError)
            {
                return result;
            }

            var responseMessage = result.ValidatedMessage;

            // A message that is not a SamlResponse throws ValidatorException rather than producing
            // a validation result.
            if (responseMessage.Message is not SamlResponse samlResponse)
            {
                throw new ValidatorException();
            }

            if (samlResponse.Assertion == null)
            {
                return Invalid(responseMessage, "Invalid SAML Response", "Cannot parse SAMLResponse assertions");
            }

            var samlAuthStatements =
                samlResponse.Assertion.Statements.OfType<Saml2AuthenticationStatement>().ToList();

            // Zero statements fail here as well as two or more. The description text is the same
            // in both cases, but DebugDetails gives the actual count.
            if (samlAuthStatements.Count != 1)
            {
                return Invalid(responseMessage, "Invalid SAML Response", "Assertion contains too many AuthnStatements", $"Assertion contains '{samlAuthStatements.Count}' authentication statements. Expected 1.");
            }

            // Individual IdPs may have no requirements for Authentication Context
            if (options.RequestedAuthenticationContext != null)
            {
                var contextRef = samlAuthStatements[0].AuthenticationContext.ClassReference;

                switch (options.RequestedAuthenticationContext.Comparison)
                {
                    case Comparison.Exact:
                        // The check passes if any configured reference equals the received one,
                        // comparing absolute URIs unescaped and case-sensitively. This means
                        // percent-encoded and plain forms of the same URI compare equal.
                        if (!options.RequestedAuthenticationContext.ContextClassReferences.Any(x =>
                            Uri.Compare(
                                    x,
                                    contextRef,
                                    UriComponents.AbsoluteUri,
                                    UriFormat.Unescaped,
                                    StringComparison.Ordinal) == 0))
                        {
                            return Invalid(responseMessage, "Invalid SAML Response", "Subject was not authenticated using a required authentication context");
                        }
                        break;
                    case Comparison.Minimum:
                    case Comparison.Better:
                    case Comparison.Maximum:
                    // default shares this branch, so a Comparison value not listed above is also
                    // sent to the delegate rather than rejected.
                    default:
                        var context = new ResponseAuthnStatementContext(options.RequestedAuthenticationContext, samlResponse,
                            contextRef);
                        if (!options.RequestedAuthenticationContext.ContextClassReferenceValidator(context))
                        {
                            return Invalid(responseMessage, "Invalid SAML Response", "Subject was not authenticated using a required authentication context");
                        }
                        break;
                }
            }

            return new SamlValidationResult(responseMessage);
        }
             
    }
}
