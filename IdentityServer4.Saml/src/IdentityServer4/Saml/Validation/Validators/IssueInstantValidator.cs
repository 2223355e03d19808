/*
 * Rejects SAML requests or responses whose IssueInstant cannot be parsed, lies in the future, or
 * is older than the trust window. The message type only selects the wording of errors; any other
 * type is reported as unsupported.
 */
using IdentityServer4.Saml.Models;
using IdentityServer4.Saml.Services.Interfaces;
using IdentityServer4.Saml.Validation.Interfaces;
using IdentityServer4.Saml.Validation.Models;
using System;
using System.Threading.Tasks;

namespace IdentityServer4.Saml.Validation.Validators
{
    internal class IssueInstantValidator : ValidatorDecorator
    {
        private readonly ISamlTimeComparer timeComparer;

        /// <summary>
        /// Slack passed to every time comparison; negative values are refused in the constructor.
        /// </summary>
        private readonly int timeComparisonTolerance;

        /// <summary>
        /// How long after IssueInstant a message is still accepted; this value is not
        /// range-checked.
        /// </summary>
        private readonly TimeSpan trustLength;

        public IssueInstantValidator(
            ISamlTimeComparer timeComparer,
            int timeComparisonTolerance,
            TimeSpan trustLength,
            IValidator validator)
            : base(validator)
        {
            if (timeComparisonTolerance < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(timeComparisonTolerance));
            }

            this.timeComparer = timeComparer ?? throw new ArgumentNullException(nameof(timeComparer));
            this.timeComparisonTolerance = timeComparisonTolerance;
            this.trustLength = trustLength;
        }

        public override async Task<SamlValidationResult> Validate()
        {
            var result = await base.Validate();
            if (result.IsError)
            {
                return result;
            }

            var message = result.ValidatedMessage;

            string attributeName;
            string error;
            if (message.Message is Saml2Request)
            {
                attributeName = "SAMLRequest";
                error = "Invalid SAML Response";
            }
            else if (message.Message is Saml2Response)
            {
                attributeName = "SAMLResponse";
                error = "Invalid SAML Response";
            }
            else
            {
                return Invalid(message, "Unsupported SAML Request", "Unable to verify SAML message IssueInstant");
            }

            // DateTime.TryParse uses the current culture. A missing, blank or unparsable value all
            // give the same error.
            if (string.IsNullOrWhiteSpace(message.Message.IssueInstant) || !DateTime.TryParse(message.Message.IssueInstant, out var issueInstant))
            {
                return Invalid(message, error, $"Invalid {attributeName} IssueInstant");
            }

            if (timeComparer.IsFuture(issueInstant, timeComparisonTolerance))
            {
                return Invalid(message, error, $"{attributeName} IssueInstant is in the future");
            }

            // The window ends at IssueInstant plus trustLength. With IssueInstant 10:00 and a
            // five-minute trustLength, the message is rejected once 10:05 counts as past under the
            // tolerance.
            if (timeComparer.IsPast(issueInstant.Add(trustLength), timeComparisonTolerance))
            {
                return Invalid(message, error, $"{attributeName} IssueInstant too old to trust");
            }

            return new SamlValidationResult(message);
        }
    }
}
