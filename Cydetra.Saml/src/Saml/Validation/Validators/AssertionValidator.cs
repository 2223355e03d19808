/*
 * Wraps an inner validator and, once it succeeds, parses the response's assertion XML into a SAML
 * 2.0 token, builds a claims identity from it and checks the assertion against the service
 * provider options. Checks run in a fixed order: subject confirmations (InResponseTo and time
 * window), audience, the assertion conditions time window, then signature. The first failure
 * returns an invalid result. Along the way it stores the parsed assertion and identity on the
 * SamlResponse, may add a session-index claim, and attaches the identity to the message's
 * principal, so callers read these from the shared message object.
 */
using Microsoft.IdentityModel.Tokens;
using Microsoft.IdentityModel.Tokens.Saml2;
using Cydetra.Saml.Configuration;
using Cydetra.Saml.Exceptions;
using Cydetra.Saml.Models;
using Cydetra.Saml.Services;
using Cydetra.Saml.TokenHandling;
using Cydetra.Saml.Validation.Errors;
using System;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;

namespace Cydetra.Saml.Validation.Validators
{
    internal class AssertionValidator : ValidatorDecorator
    {
        private readonly ISamlDecryptionService decryptionService;
        /// <summary>
        /// Used for every NotBefore and NotOnOrAfter check, always with
        /// options.TimeComparisonTolerance.
        /// </summary>
        private readonly ISamlTimeComparer timeComparer;
        /// <summary>
        /// Supplies the encryption certificate, time tolerance, session-index claim type and
        /// WantAssertionsSigned flag read during validation.
        /// </summary>
        private readonly SamlSpOptions options;

        public AssertionValidator(ISamlTimeComparer timeComparer,
                                  ISamlDecryptionService decryptionService,
                                  SamlSpOptions options,
                                  IValidator validator) : base(validator)
        {
            this.timeComparer = timeComparer ?? throw new ArgumentNullException(nameof(timeComparer));
            this.decryptionService = decryptionService ?? throw new ArgumentNullException(nameof(decryptionService));
            this.options = options ?? throw new ArgumentNullException(nameof(options));
        }

        public override async Task<SamlValidationResult> Validate()
        {
            // The wrapped validator runs first; its error result is passed back untouched and none
            // of the checks below run.
            SamlValidationResult result = await base.Validate();

            if (result.IsError)
            {
                return result;
            }

            ValidatedSamlMessage message = result.ValidatedMessage;

            // Only responses carry assertions, so a message of any other type throws
            // ValidatorException instead of producing an invalid result.
            if (message.Message is not SamlResponse response)
            {
                throw new ValidatorException();
            }

            if (response.AssertionXml == null)
            {
                return Invalid(message,
                               "Invalid SAML Response",
                               "Cannot parse SAMLResponse assertions");
            }

            // A new handler is built on every call from the decryption service, options and
            // encryption certificate; the same instance both reads the token and builds the
            // identity.
            SamlSecurityTokenHandler tokenHandler = new SamlSecurityTokenHandler(this.decryptionService,
                                                                                 this.options,
                                                                                 this.options.EncryptionCertificate);

            Saml2SecurityToken? token;
            try
            {
                // Parsing works on the element's OuterXml string. Any exception becomes an invalid
                // result carrying the exception type and message. A token that is not a
                // Saml2SecurityToken becomes null through the 'as' cast and is rejected below.
                token = tokenHandler.ReadToken(response.AssertionXml.OuterXml) as Saml2SecurityToken;
            }
            catch (Exception ex)
            {
                return Invalid(message,
                               "Invalid SAML Response",
                               $"Failed to parse and validate SAMLResponse assertions. Exception: {ex.GetType()}, Message: {ex.Message}");
            }

            if (token == null)
            {
                return Invalid(message,
                               "Invalid SAML Response",
                               "Failed to parse and validate SAMLResponse assertions.");
            }

            response.Assertion = token.Assertion;

            // The identity is built from the token's issuer with default
            // TokenValidationParameters, and is stored on the response before the remaining checks
            // run.
            response.Identity = tokenHandler.CreateClaimsIdentity(token,
                                                                  token.Issuer,
                                                                  new TokenValidationParameters());

            if (response.Assertion == null)
            {
                return Invalid(message,
                               "Invalid SAML Response",
                               "Failed to parse SAMLResponse assertions");
            }

            if (response.Assertion.Subject != null)
            {
                // Each confirmation that has SubjectConfirmationData is checked, and the first one
                // that fails returns at once.
                foreach (Saml2SubjectConfirmation confirmation in response.Assertion.Subject
                                                                          .SubjectConfirmations)
                {
                    if (confirmation.SubjectConfirmationData != null)
                    {
                        // When the response carries InResponseTo, each confirmation must carry the
                        // same value, and a missing one compares as null and fails. Example:
                        // response 'id1', confirmation without a value → rejected, with both
                        // values in the detail.
                        if (response.InResponseTo != null)
                        {

                            if (response.InResponseTo.Value != confirmation.SubjectConfirmationData
                                                                           .InResponseTo?.Value)
                            {
                                return Invalid(message,
                                               "Invalid SAML Response",
                                               "SAMLResponse assertion contained incorrect InResponseTo value",
                                               $"Received assertion InResponseTo value: '{confirmation.SubjectConfirmationData.InResponseTo?.Value}'. Expected: '{response.InResponseTo.Value}'");
                            }
                        }
                        else if (response.InResponseTo == null
                                 && confirmation.SubjectConfirmationData.InResponseTo != null)
                        {
                            // The reverse case is rejected too: the response has no InResponseTo
                            // but the confirmation does.
                            return Invalid(message,
                                           "Invalid SAML Response",
                                           "SAMLResponse assertion contains InResponseTo value but message does not");
                        }

                        // Each bound of the confirmation window is optional and is checked only
                        // when present.
                        if (confirmation.SubjectConfirmationData.NotBefore.HasValue)
                        {
                            if (this.timeComparer.IsFuture(confirmation.SubjectConfirmationData
                                                                       .NotBefore.Value,
                                                           this.options.TimeComparisonTolerance))
                            {
                                return Invalid(message,
                                               "Invalid SAML Response",
                                               $"SAMLResponse Subject should not be used before {confirmation.SubjectConfirmationData.NotBefore.Value.ToUniversalTime()}");
                            }
                        }

                        if (confirmation.SubjectConfirmationData.NotOnOrAfter.HasValue)
                        {
                            if (this.timeComparer.IsPast(confirmation.SubjectConfirmationData
                                                                    .NotOnOrAfter.Value,
                                                         this.options.TimeComparisonTolerance))
                            {
                                return Invalid(message,
                                               "Invalid SAML Response",
                                               $"SAMLResponse Subject has expired. NotOnOrAfter: {confirmation.SubjectConfirmationData.NotOnOrAfter.Value.ToUniversalTime()}");
                            }
                        }
                    }
                }
            }

            // An assertion with no conditions, no restriction list or an empty list passes.
            // Otherwise it passes when any audience in any restriction, compared by its ToString
            // text, exactly equals message.EntityId, so one matching restriction is enough.
            if (response.Assertion.Conditions?.AudienceRestrictions != null)
            {
                if (response.Assertion.Conditions
                                .AudienceRestrictions.Any()
                    && !response.Assertion.Conditions.AudienceRestrictions
                                .Any(x => x.Audiences.Any(y => y.ToString() == message.EntityId)))
                {
                    return Invalid(message,
                                   "Invalid SAML Response",
                                   "SAMLResponse contains incorrect audience restriction",
                                   $"Expected audience restriction '{message.EntityId}'");
                }
            }

            // The assertion-level Conditions window is checked the same way as the confirmation
            // window, independently of it.
            if (response.Assertion.Conditions?.NotBefore.HasValue == true)
            {
                if (this.timeComparer.IsFuture(response.Assertion.Conditions.NotBefore.Value,
                                               this.options.TimeComparisonTolerance))
                {
                    return Invalid(message,
                                   "Invalid SAML Response",
                                   $"SAMLResponse Assertion should not be used before {response.Assertion.Conditions.NotBefore.Value.ToUniversalTime()}");
                }
            }

            if (response.Assertion.Conditions?.NotOnOrAfter.HasValue == true)
            {
                if (this.timeComparer.IsPast(response.Assertion.Conditions.NotOnOrAfter.Value,
                                             this.options.TimeComparisonTolerance))
                {
                    return Invalid(message,
                                   "Invalid SAML Response",
                                   $"SAMLResponse Assertion has expired. NotOnOrAfter: {response.Assertion.Conditions.NotOnOrAfter.Value.ToUniversalTime()}");
                }
            }

            // The session-index claim is added only when a claim type is configured. It is taken
            // from the first authentication statement and is skipped when there is no such
            // statement or it has no SessionIndex.
            if (!string.IsNullOrWhiteSpace(this.options.IdPSessionIndexClaimType))
            {
                Saml2AuthenticationStatement? loginStatement = response.Assertion.Statements
                                                                       .OfType<Saml2AuthenticationStatement>()
                                                                       .FirstOrDefault();
                if (loginStatement?.SessionIndex != null)
                {
                    response.Identity.AddClaim(new Claim(this.options.IdPSessionIndexClaimType, loginStatement.SessionIndex!));
                }
            }

            // The identity becomes the only identity of a new principal when the message has none
            // yet; otherwise it is added as an extra identity.
            if (message.Subject == null)
            {
                message.Subject = new ClaimsPrincipal(response.Identity);
            }
            else
            {
                message.Subject?.AddIdentity(response.Identity);
            }

            if (this.options.WantAssertionsSigned && response.Assertion.Signature == null)
            {
                return Invalid(message,
                               "Invalid SAML Response",
                               "SAMLResponse Assertion is not signed, but WantAssertionsSigned is set to true");
            }

            // On success a new result wraps the same message, which now carries Assertion,
            // Identity and Subject.
            return new SamlValidationResult(message);
        }
    }
}
