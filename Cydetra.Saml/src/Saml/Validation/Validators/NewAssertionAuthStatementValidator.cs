/*
 * Checks the authentication statement of a SAML response inside the shared validation context used
 * by SamlSingleSignOnResponseValidator. It does not return a result; instead it records typed
 * errors on the context, tagged with this validator's type and the entity ID. Later validators
 * therefore still run, and the caller can see which check failed. It treats a missing statement
 * separately from too many, then applies the same authentication context comparison as
 * AssertionAuthStatementValidator when the options request one.
 */
using Microsoft.IdentityModel.Tokens.Saml2;
using Cydetra.Saml.Configuration;
using Cydetra.Saml.Models;
using Cydetra.Saml.Validation.Errors;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Cydetra.Saml.Validation.Validators
{
    internal class NewAssertionAuthStatementValidator : ISamlMessageValidator
    {
        /// <summary>
        /// The wrong option or message type throws ArgumentException. Otherwise the work is
        /// synchronous, and the method returns a completed task.
        /// </summary>
        public Task Validate(ISamlMessageValidationContext validationContext)
        {
            if (validationContext.SamlOptions is not SamlSpOptions samlOptions)
            {
                throw new ArgumentException("SAML Options not of Type SamlSpOptions");
            }

            if (validationContext.SamlMessage is not SamlResponse samlResponse)
            {
                throw new ArgumentException("SAML Message is not SamlResponse");
            }

            var samlAuthStatements =
                samlResponse.Assertion.Statements.OfType<Saml2AuthenticationStatement>().ToList();

            // Each count failure records one error and stops, so the context check never runs
            // against zero statements or several.
            if (samlAuthStatements.Count == 0)
            {
                var missing =
                    new AssertionAuthStatementMissing(this.GetType(), validationContext.EntityId);

                validationContext.AddError(missing);
                
                return Task.CompletedTask;

            }

            if (samlAuthStatements.Count > 1)
            {
                var tooMany =
                    new AssertionAuthStatementTooMany(GetType(), validationContext.EntityId, samlAuthStatements.Count);
                validationContext.AddError(tooMany);
                return Task.CompletedTask;

            }

            // No auth context required - stop validating
            if (samlOptions.RequestedAuthenticationContext == null)
            {
                return Task.CompletedTask;
            }

            var contextRef = samlAuthStatements[0].AuthenticationContext.ClassReference;

            switch (samlOptions.RequestedAuthenticationContext.Comparison)
            {
                case Comparison.Exact:
                    // Same URI comparison as AssertionAuthStatementValidator: absolute URI,
                    // unescaped, ordinal. A failure records both the expected references and the
                    // one received.
                    if (!samlOptions.RequestedAuthenticationContext.ContextClassReferences.Any(x =>
                        Uri.Compare(x, contextRef, UriComponents.AbsoluteUri, UriFormat.Unescaped,
                            StringComparison.Ordinal) == 0))
                    {
                        var exact = new AuthStatementContextNotMet(GetType(), validationContext.EntityId, samlOptions.RequestedAuthenticationContext.ContextClassReferences, contextRef, Comparison.Exact);
                        validationContext.AddError(exact);
                    }
                    break;
                case Comparison.Minimum:
                case Comparison.Better:
                case Comparison.Maximum:
                    // Minimum, Better and Maximum are judged by the configured delegate, which
                    // receives the requested context, the response and the received reference.
                    var responseContext =
                         new ResponseAuthnStatementContext(samlOptions.RequestedAuthenticationContext, samlResponse, contextRef);
                    if (!samlOptions.RequestedAuthenticationContext.ContextClassReferenceValidator(
                                responseContext))
                    {
                        var levels = new AuthStatementContextNotMet(GetType(), validationContext.EntityId, samlOptions.RequestedAuthenticationContext.ContextClassReferences, contextRef, samlOptions.RequestedAuthenticationContext.Comparison);
                        validationContext.AddError(levels);
                    }
                    break;
                // Unlike AssertionAuthStatementValidator, an unknown Comparison value throws here
                // instead of being passed to the delegate.
                default:
                    throw new ArgumentOutOfRangeException();
            }

            return Task.CompletedTask;

        }
    }
}
