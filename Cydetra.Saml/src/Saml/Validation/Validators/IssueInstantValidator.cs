/*
 * Rejects SAML messages whose IssueInstant is missing, unparseable, ahead of the current time, or
 * older than a configured trust window. The validator decorates an inner validator and runs it
 * first. It acts only on a successful result whose Message has already been parsed into a
 * SamlRequest, SamlResponse or SamlArtifactResolutionRequest. Both time checks go through the
 * injected ISamlTimeComparer with the same tolerance in seconds.
 */
using System;
using System.Threading.Tasks;

using Cydetra.Saml.Models;
using Cydetra.Saml.Services;

namespace Cydetra.Saml.Validation.Validators
{
    /// <summary>
    /// Decorates a <see cref="_validator">validator</see> and validates the IssueInstant
    /// </summary>
    internal class IssueInstantValidator : ValidatorDecorator
    {
        private readonly ISamlTimeComparer _timeComparer;
        /// <summary>
        /// Seconds of clock skew allowed in both checks; the constructor rejects negative values
        /// but accepts zero.
        /// </summary>
        private readonly int _timeComparisonTolerance;
        /// <summary>
        /// How long after IssueInstant the message stays acceptable; it is added to the instant
        /// before the past check.
        /// </summary>
        private readonly TimeSpan _trustLength;

        /// <summary>
        /// Construct an IssueInstantValidator instance
        /// </summary>
        /// <param name="timeComparer">The time comparer to use to compare dates</param>
        /// <param name="timeComparisonTolerance">The tolerance for time comparisons in seconds</param>
        /// <param name="trustLength">The length of time to trust signed messages</param>
        /// <param name="validator">The inner validator to call</param>
        public IssueInstantValidator(ISamlTimeComparer timeComparer, int timeComparisonTolerance, TimeSpan trustLength,
            IValidator validator)
            : base(validator)
        {
            if (timeComparisonTolerance < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(timeComparisonTolerance));
            }

            _timeComparer = timeComparer ?? throw new ArgumentNullException(nameof(timeComparer));
            _timeComparisonTolerance = timeComparisonTolerance;
            _trustLength = trustLength;
        }

        /// <inheritdoc />
        public override async Task<SamlValidationResult> Validate()
        {
            SamlValidationResult result = await base.Validate();
            if (result.IsError)
            {
                return result;
            }

            ValidatedSamlMessage validatedMessage = result.ValidatedMessage!;

            string messageType;
            string badRequestMessage;
            if (validatedMessage.Message is SamlRequest)
            {
                messageType = "SAMLRequest";
                badRequestMessage = "Invalid SAML Request";
            }
            else if (validatedMessage.Message is SamlResponse)
            {
                messageType = "SAMLResponse";
                badRequestMessage = "Invalid SAML Response";
            }
            else if (validatedMessage.Message is SamlArtifactResolutionRequest)
            {
                messageType = "ArtifactResolve";
                badRequestMessage = "Invalid SAML ArtifactResolve Request";
            }
            else
            {
                // Any other message type cannot be checked and is reported as unsupported rather
                // than invalid.
                return Invalid(validatedMessage, "Unsupported SAML Request", "Unable to verify SAML message IssueInstant");
            }

            // Whitespace-only and unparseable values fail with the same text, for example 'Invalid
            // SAMLRequest IssueInstant'.
            if (string.IsNullOrWhiteSpace(validatedMessage.Message.IssueInstant) ||
                !DateTime.TryParse(validatedMessage.Message.IssueInstant, out var issueInstant))
            {
                return Invalid(validatedMessage, badRequestMessage, $"Invalid {messageType} IssueInstant");
            }

            // The future check runs first, so a message stamped ahead of the clock is reported as
            // future even when the trust length is short.
            if (_timeComparer.IsFuture(issueInstant, _timeComparisonTolerance))
            {
                return Invalid(validatedMessage, badRequestMessage, $"{messageType} IssueInstant is in the future");
            }

            // With a five-minute trust length, a message issued at 12:00 is checked as 12:05, and
            // once 12:05 is past, allowing for the tolerance, it is too old.
            if (_timeComparer.IsPast(issueInstant.Add(_trustLength), _timeComparisonTolerance))
            {
                return Invalid(validatedMessage, badRequestMessage, $"{messageType} IssueInstant too old to trust");
            }

            return new SamlValidationResult(validatedMessage);
        }
    }
}
