/*
 * Checks an already parsed SAML response assertion against the service provider options and
 * records each failure as a typed error on the validation context rather than returning early.
 * Subject confirmations (InResponseTo and time window), audience, the assertion conditions time
 * window and signature are all checked in turn, so one call can add several errors. Time checks
 * use the current UTC time from IDateTimeService and treat TimeComparisonTolerance as minutes, and
 * NotBefore bounds are widened further by MessageTrustLength. Every path that does not throw
 * returns an already completed task.
 */
using Microsoft.IdentityModel.Tokens.Saml2;
using Cydetra.Saml.Configuration;
using Cydetra.Saml.Exceptions;
using Cydetra.Saml.Models;
using Cydetra.Saml.Services;
using Cydetra.Saml.Validation.Errors;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Cydetra.Saml.Validation.Validators
{
    internal class NewAssertionValidator : ISamlMessageValidator
    {
        /// <summary>
        /// Source of the current UTC time for every window check.
        /// </summary>
        private readonly IDateTimeService dateTimeService;
        private readonly ISamlDecryptionService decryptionService;

        public NewAssertionValidator(
            IDateTimeService dateTimeService,
            ISamlDecryptionService samlDecryptionService)
        {
            this.dateTimeService = dateTimeService ?? throw new ArgumentNullException(nameof(dateTimeService));
            this.decryptionService = samlDecryptionService ?? throw new ArgumentNullException(nameof(samlDecryptionService));
        }

        public Task Validate(ISamlMessageValidationContext validationContext)
        {
            // A wrong options type or message type is a caller error and throws ArgumentException
            // instead of adding a validation error.
            if (validationContext.SamlOptions is not SamlSpOptions options)
            {
                throw new ArgumentException("SAML Options not of Type SamlSpOptions");
            }

            if (validationContext.SamlMessage is not SamlResponse samlResponse)
            {
                throw new ArgumentException("SAML Message is not SamlResponse");
            }

            // A missing AssertionXml is the only case that stops early: it adds one error and
            // skips every other check. The checks below read samlResponse.Assertion and do not
            // parse AssertionXml.
            if (samlResponse.AssertionXml == null)
            {
                AssertionXmlMissing error = new AssertionXmlMissing(typeof(NewAssertionValidator),
                                                                         validationContext.EntityId);
                validationContext.AddError(error);

                return Task.CompletedTask;
            }

            if (samlResponse.Assertion.Subject != null)
            {
                // Each confirmation with SubjectConfirmationData is checked, and errors from every
                // failing confirmation are added, not just from the first.
                foreach (Saml2SubjectConfirmation confirmation in samlResponse.Assertion.Subject
                                                                              .SubjectConfirmations)
                {
                    if (confirmation.SubjectConfirmationData != null)
                    {
                        // When the response has InResponseTo, each confirmation's value must equal
                        // it, and a missing value counts as a mismatch. When the response has
                        // none, a confirmation that carries one adds ResponseInResponseToMissing.
                        if (samlResponse.InResponseTo != null)
                        {

                            if (samlResponse.InResponseTo.Value != confirmation.SubjectConfirmationData
                                                                               .InResponseTo?.Value)
                            {
                                AssertionInResponseToInvalid error = new AssertionInResponseToInvalid(typeof(NewAssertionValidator),
                                                                         validationContext.EntityId,
                                                                         confirmation.SubjectConfirmationData
                                                                                     .InResponseTo?.Value);
                                validationContext.AddError(error);
                            }
                        }
                        else if (samlResponse.InResponseTo == null
                                 && confirmation.SubjectConfirmationData.InResponseTo != null)
                        {
                            ResponseInResponseToMissing error = new ResponseInResponseToMissing(typeof(NewAssertionValidator),
                                                                         validationContext.EntityId);
                            validationContext.AddError(error);
                        }

                        if (confirmation.SubjectConfirmationData.NotBefore.HasValue)
                        {
                            // Both confirmation bounds are converted to UTC before they are
                            // compared with the UTC clock.
                            DateTime notBefore = confirmation.SubjectConfirmationData
                                                             .NotBefore.Value.ToUniversalTime();
                            // The early bound is widened by MessageTrustLength plus the tolerance
                            // in minutes. Example: NotBefore 12:00 UTC, MessageTrustLength 5
                            // minutes, tolerance 2 → an error only if now is before 11:53.
                            TimeSpan messageTrustTolerance = options.MessageTrustLength
                                                                    .Add(TimeSpan.FromMinutes(options
                                                                                                  .TimeComparisonTolerance));
                            if (dateTimeService.GetCurrentUtcDateTime() < (notBefore.Add(-messageTrustTolerance)))
                            {
                                AssertionSubjectNotBefore error = new AssertionSubjectNotBefore(typeof(NewAssertionValidator),
                                                                                              validationContext.EntityId,
                                                                                              notBefore);
                                validationContext.AddError(error);
                            }
                        }

                        if (confirmation.SubjectConfirmationData.NotOnOrAfter.HasValue)
                        {
                            DateTime notOnOrAfter = confirmation.SubjectConfirmationData
                                                                .NotOnOrAfter.Value.ToUniversalTime();
                            // The late bound uses only the tolerance, without MessageTrustLength.
                            // Example: NotOnOrAfter 12:00 UTC, tolerance 2 → an error from 12:02
                            // onward, 12:02 included.
                            TimeSpan tolerance = TimeSpan.FromMinutes(options.TimeComparisonTolerance);
                            if (dateTimeService.GetCurrentUtcDateTime() >= (notOnOrAfter.Add(tolerance)))
                            {
                                AssertionSubjectNotOnOrAfter error = new AssertionSubjectNotOnOrAfter(typeof(NewAssertionValidator),
                                                                         validationContext.EntityId,
                                                                         confirmation.SubjectConfirmationData.NotOnOrAfter.Value);
                                validationContext.AddError(error);
                            }
                        }
                    }
                }
            }

            // The check passes with no conditions, no restriction list or an empty one. Otherwise
            // some audience in some restriction must equal the context EntityId by its ToString
            // text, and the error carries the full restriction list.
            if (samlResponse.Assertion.Conditions?.AudienceRestrictions != null)
            {
                if (samlResponse.Assertion.Conditions
                                .AudienceRestrictions.Any()
                    && !samlResponse.Assertion.Conditions.AudienceRestrictions
                                    .Any(x => x.Audiences.Any(y => y.ToString() == validationContext.EntityId)))
                {
                    AssertionAudienceInvalid error = new AssertionAudienceInvalid(typeof(NewAssertionValidator),
                                                                         validationContext.EntityId,
                                                                         samlResponse.Assertion.Conditions.AudienceRestrictions);

                    validationContext.AddError(error);
                }
            }

            if (samlResponse.Assertion.Conditions?.NotBefore.HasValue == true)
            {
                // The assertion conditions use the same bounds as the subject confirmation:
                // NotBefore is widened by MessageTrustLength plus the tolerance, and NotOnOrAfter
                // by the tolerance only.
                DateTime notBefore = samlResponse.Assertion.Conditions.NotBefore.Value.ToUniversalTime();
                TimeSpan tolerance = options.MessageTrustLength.Add(TimeSpan.FromMinutes(options.TimeComparisonTolerance));
                if (dateTimeService.GetCurrentUtcDateTime() < notBefore.Add(-tolerance))
                {
                    // The error receives the original NotBefore value wrapped in a DateTimeOffset,
                    // not the UTC-converted local.
                    AssertionNotBefore error = new AssertionNotBefore(typeof(NewAssertionValidator),
                                                                         validationContext.EntityId,
                                                                         new DateTimeOffset(samlResponse.Assertion.Conditions.NotBefore.Value));
                    validationContext.AddError(error);
                }
            }

            if (samlResponse.Assertion.Conditions?.NotOnOrAfter.HasValue == true)
            {
                DateTime notOnOrAfter = samlResponse.Assertion.Conditions.NotOnOrAfter.Value.ToUniversalTime();
                TimeSpan tolerance = TimeSpan.FromMinutes(options.TimeComparisonTolerance);
                if (dateTimeService.GetCurrentUtcDateTime() >= notOnOrAfter.Add(tolerance))
                {
                    AssertionNotOnOrAfter error = new AssertionNotOnOrAfter(typeof(NewAssertionValidator),
                                                                         validationContext.EntityId,
                                                                         samlResponse.Assertion.Conditions.NotOnOrAfter.Value);
                    validationContext.AddError(error);
                }
            }

            // Unlike the time checks, this depends only on WantAssertionsSigned and on whether the
            // assertion has a Signature element.
            if (options.WantAssertionsSigned && samlResponse.Assertion.Signature == null)
            {
                AssertionNotSigned error = new AssertionNotSigned(typeof(NewAssertionValidator), validationContext.EntityId);
                validationContext.AddError(error);
            }

            return Task.CompletedTask;
        }
    }
}
