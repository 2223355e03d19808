/*
 * Validates an incoming LogoutRequest. It can demand an authenticated subject, then parses the
 * decoded message and checks type, ID, issuer, expiry, NameID and logout reason. The subject check
 * runs before parsing, so an unauthenticated call fails without the XML being read. For the
 * HTTP-Artifact binding, the decoded text is unwrapped and the inner request XML replaces
 * DecodedRawSamlMessage. The first failing check returns; on success the parsed request becomes
 * Message, which outer decorators such as IdentityProviderValidator rely on.
 */
using System;
using System.Threading.Tasks;

using Cydetra.Saml.Extensions;
using Cydetra.Saml.Models;
using Cydetra.Saml.Services;

namespace Cydetra.Saml.Validation.Validators
{
    /// <summary>
    /// Decorates a <see cref="_validator">validator</see> and validates a <see cref="SamlRequest"/>
    /// </summary>
    internal class SamlLogoutRequestValidator : ValidatorDecorator
    {
        private readonly ISamlTimeComparer timeComparer;
        /// <summary>
        /// Seconds of skew allowed when deciding whether NotOnOrAfter has passed.
        /// </summary>
        private readonly int timeComparisonTolerance;
        /// <summary>
        /// When false, a request from an anonymous caller still goes on to the XML checks.
        /// </summary>
        private readonly bool requireAuthenticatedUserForLogoutRequests;

        /// <summary>
        /// Construct a SamlLogoutRequestValidator
        /// </summary>
        /// <param name="timeComparer">The time comparer for validating request expiry</param>
        /// <param name="timeComparisonTolerance">The time tolerance for validating request expiry</param>
        /// <param name="requireAuthenticatedUserForLogoutRequests">Must there be an incoming authentication to validate</param>
        /// <param name="validator">The inner validator to call</param>
        public SamlLogoutRequestValidator(ISamlTimeComparer timeComparer, int timeComparisonTolerance, bool requireAuthenticatedUserForLogoutRequests, IValidator validator) : base(validator)
        {
            this.timeComparer = timeComparer ?? throw new ArgumentNullException(nameof(timeComparer));
            this.timeComparisonTolerance = timeComparisonTolerance;
            this.requireAuthenticatedUserForLogoutRequests = requireAuthenticatedUserForLogoutRequests;
        }

        /// <inheritdoc />
        public override async Task<SamlValidationResult> Validate()
        {
            SamlValidationResult result = await base.Validate();
            if (result.IsError)
            {
                return result;
            }

            ValidatedSamlMessage message = result.ValidatedMessage!;

            // This check uses the principal captured from the HTTP request by the innermost
            // validator, not anything in the SAML XML.
            if (!message.Subject.IsAuthenticated() &&
                requireAuthenticatedUserForLogoutRequests)
            {
                return Invalid(message, "Invalid SAML Request", "Logout request received for an incorrect or unauthenticated user");
            }

            SamlRequest request;
            try
            {
                if (message.BindingType == "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Artifact")
                {
                    var wrapper = new SamlArtifactRequestWrapper(message.DecodedRawSamlMessage!);
                    message.DecodedRawSamlMessage = wrapper.SamlRequestXml;
                    request = wrapper;
                }
                else
                {
                    request = new SamlRequest(message.DecodedRawSamlMessage!);
                }
            }
            catch (Exception exception)
            {
                return Invalid(message, "Invalid SAML Request", exception.Message);
            }

            if (request.Type != "LogoutRequest")
            {
                return Invalid(message, "Invalid SAML Request", "Invalid request type");
            }

            if (string.IsNullOrWhiteSpace(request.Id?.Value))
            {
                return Invalid(message, "Invalid SAML Request", "SAMLRequest is missing ID");
            }

            if (string.IsNullOrWhiteSpace(request.Issuer?.Id))
            {
                return Invalid(message, "Invalid SAML Request", "SAMLRequest is missing issuer");
            }

            // NotOnOrAfter is optional, but when present it must parse and must not be past.
            // Example: with a 60-second tolerance, the time comparer judges a 12:00 value against
            // now allowing that skew, and the error shows the value in UTC.
            if (!string.IsNullOrWhiteSpace(request.NotOnOrAfter))
            {
                if (string.IsNullOrWhiteSpace(request.NotOnOrAfter) ||
                    !DateTime.TryParse(request.NotOnOrAfter, out var notOnOrAfter))
                {
                    return Invalid(message, "Invalid SAML Request", "SAMLRequest has invalid NotOnOrAfter value");
                }

                if (timeComparer.IsPast(notOnOrAfter, timeComparisonTolerance))
                {
                    return Invalid(message, "Invalid SAML Request", $"SAMLRequest has expired. NotOnOrAfter: {notOnOrAfter.ToUniversalTime()}");
                }
            }

            // Whitespace-only NameID values count as missing.
            if (string.IsNullOrWhiteSpace(request.NameId?.Value))
            {
                return Invalid(message, "Invalid SAML Request", "SAMLRequest is missing name ID");
            }

            // An absent or empty Reason is accepted. Any reason other than the user-initiated URN
            // is reported as unsupported rather than invalid, with the received value in the log
            // description.
            if (!string.IsNullOrEmpty(request.Reason) && request.Reason != "urn:oasis:names:tc:SAML:2.0:logout:user")
            {
                return Invalid(message, "Unsupported SAML Request", "Only user requested logout supported", $"Unsupported logout reason '{request.Reason}'. Only 'urn:oasis:names:tc:SAML:2.0:logout:user' is supported");
            }

            message.Message = request;

            return new SamlValidationResult(message);
        }
    }
}
