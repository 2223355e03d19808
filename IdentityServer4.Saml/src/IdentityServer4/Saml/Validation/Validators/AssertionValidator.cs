/*
 * Turns the assertion XML of an already parsed SAML response into a checked assertion and claims
 * identity, then attaches that identity to the message's subject. It first takes the earlier
 * result from base.Validate() and stops on any error there. It then reads the token with a handler
 * built around the configured encryption certificate. Next it applies subject-confirmation time
 * windows, audience restrictions and the assertion's own NotBefore/NotOnOrAfter conditions,
 * returning on the first failure. It needs message.Message to be a Saml2Response with AssertionXml
 * filled; EncryptedAssertionValidator fills it for encrypted responses, so that step has to run
 * earlier in the chain.
 */
using IdentityServer4.Extensions;
using IdentityServer4.Saml.Exceptions;
using IdentityServer4.Saml.Models;
using IdentityServer4.Saml.Services.Interfaces;
using IdentityServer4.Saml.TokenHandling;
using IdentityServer4.Saml.Validation.Interfaces;
using IdentityServer4.Saml.Validation.Models;
using Microsoft.IdentityModel.Tokens.Saml2;
using System;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;

namespace IdentityServer4.Saml.Validation.Validators
{
    internal class AssertionValidator : ValidatorDecorator
    {
        /// <summary>
        /// Decides whether a timestamp lies in the future or the past, allowing
        /// options.TimeComparisonTolerance of slack; used for every time window below.
        /// </summary>
        private readonly ISamlTimeComparer timeComparer;

        /// <summary>
        /// Supplies the encryption certificate handed to the token handler and the tolerance used
        /// in all time checks.
        /// </summary>
        private readonly Configuration.SamlSpOptions options;

        public AssertionValidator(
            ISamlTimeComparer timeComparer,
            Configuration.SamlSpOptions options,
            IValidator validator)
            : base(validator)
        {
            // Both dependencies are required, so a null one fails at construction rather than on
            // the first message.
            this.timeComparer = timeComparer ?? throw new ArgumentNullException(nameof(timeComparer));
            this.options = options ?? throw new ArgumentNullException(nameof(options));
        }

        public override async Task<SamlValidationResult> Validate()
        {
            var result = await base.Validate();
            if (result.IsError)
            {
                return result;
            }

            var message = result.ValidatedMessage;
            // Only a response can carry an assertion; anything else here means the chain was
            // assembled wrongly, so it throws instead of returning an invalid result.
            var response = message.Message as Saml2Response;
            if (response == null)
            {
                throw new ValidatorException();
            }

            // Without assertion XML there is nothing to read, for example when an encrypted
            // response was never decrypted.
            if (response.AssertionXml == null)
            {
                return Invalid(message, "Invalid SAML Response", "Cannot parse SAMLResponse assertions");
            }

            Saml2pSecurityTokenHandler tokenHandler = new Saml2pSecurityTokenHandler(this.options.EncryptionCertificate);
            Saml2SecurityToken securityToken = null;
            try
            {
                // Any exception from reading, such as malformed XML, becomes an invalid result
                // carrying the exception type and message. A token of another type casts to null
                // and is rejected just after.
                securityToken = tokenHandler.ReadToken(response.AssertionXml.OuterXml) as Saml2SecurityToken;
            }
            catch(Exception exception)
            {
                return Invalid(message, "Invalid SAML Response", $"Failed to parse and validate SAMLReponse assertions. Exception: {exception.GetType()}, Message: {exception.Message}");
            }

            if (securityToken == null)
            {
                return Invalid(message, "Invalid SAML Response", "Failed to parse and validate SAMLReponse assertions.");
            }

            // Assertion and identity are stored on the response itself so later code can read them
            // from message.Message.
            response.Assertion = securityToken.Assertion;
            response.Identity = tokenHandler.CreateClaimsIdentity(securityToken, securityToken.Issuer, new Microsoft.IdentityModel.Tokens.TokenValidationParameters());

            if (response.Assertion == null)
            {
                return Invalid(message, "Invalid SAML Response", "Failed to parse SAMLReponse assertions");
            }

            if (response.Assertion.Subject != null)
            {
                // Confirmations are checked in turn, and the first one outside its window ends
                // validation. Confirmations without data, or without a given bound, are skipped.
                foreach (var confirmation in response.Assertion.Subject.SubjectConfirmations)
                {
                    if (confirmation.SubjectConfirmationData != null)
                    {
                        if (confirmation.SubjectConfirmationData.NotBefore.HasValue)
                        {
                            if (timeComparer.IsFuture(confirmation.SubjectConfirmationData.NotBefore.Value, options.TimeComparisonTolerance))
                            {
                                return Invalid(
                                    message,
                                    "Invalid SAML Response",
                                    $"SAMLResponse Subject should not be used before {confirmation.SubjectConfirmationData.NotBefore.Value.ToUniversalTime()}");
                            }
                        }

                        if (confirmation.SubjectConfirmationData.NotOnOrAfter.HasValue)
                        {
                            if (timeComparer.IsPast(confirmation.SubjectConfirmationData.NotOnOrAfter.Value, options.TimeComparisonTolerance))
                            {
                                return Invalid(
                                    message,
                                    "Invalid SAML Response",
                                    $"SAMLResponse Subject has expired. NotOnOrAfter: {confirmation.SubjectConfirmationData.NotOnOrAfter.Value.ToUniversalTime()}");
                            }
                        }
                    }
                }
            }

            // Verifying we are part of the audiences
            if (response.Assertion.Conditions?.AudienceRestrictions != null && response.Assertion.Conditions.AudienceRestrictions.Any())
            {
                // The check passes when any restriction lists any audience whose string form
                // equals message.EntityId exactly. For example, restrictions {a, b} and {c} with
                // EntityId c pass. An assertion with no restrictions skips the check entirely.
                if (!response.Assertion.Conditions.AudienceRestrictions.Any(x => x.Audiences.Any(y => y.ToString() == message.EntityId)))
                {
                    return Invalid(message, "Invalid SAML Response", "SAMLResponse contains incorrect audience restriction");
                }
            }

            // A missing Conditions element or a missing bound leaves the assertion unbounded on
            // that side.
            if (response.Assertion.Conditions?.NotBefore.HasValue == true)
            {
                if (timeComparer.IsFuture(response.Assertion.Conditions.NotBefore.Value, options.TimeComparisonTolerance))
                {
                    return Invalid(
                        message,
                        "Invalid SAML Response",
                        $"SAMLResponse Assertion should not be used before {(response.Assertion.Conditions.NotBefore.Value).ToUniversalTime()}");
                }
            }

            if (response.Assertion.Conditions?.NotOnOrAfter.HasValue == true)
            {
                if (timeComparer.IsPast(response.Assertion.Conditions.NotOnOrAfter.Value, options.TimeComparisonTolerance))
                {
                    return Invalid(
                        message,
                        "Invalid SAML Response",
                        $"SAMLResponse Assertion has expired. NotOnOrAfter: {response.Assertion.Conditions.NotOnOrAfter.Value.ToUniversalTime()}");
                }
            }

            // A message with no subject gets a new principal built from this identity. Otherwise
            // the identity is added, so identities already on the principal are kept.
            if (message.Subject == null)
            {
                message.Subject = new ClaimsPrincipal(response.Identity);
            }
            else
            {
                message.Subject?.AddIdentity(response.Identity);
            }

            return new SamlValidationResult(message);
        }
    }
}
