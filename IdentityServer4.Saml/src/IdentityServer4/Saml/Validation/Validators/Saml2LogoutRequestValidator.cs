/*
 * Validates a SAML logout request against the user currently signed in. After the earlier result
 * succeeds, it may refuse anonymous callers. It then parses the decoded text and checks type, ID,
 * issuer, optional NotOnOrAfter expiry, name ID and reason. Finally it requires the name ID to
 * equal the signed-in user's subject id. Whether a user must be signed in at all is governed by
 * RequireAuthenticatedUserForSignOutMessage in the message options.
 */
using IdentityServer4.Extensions;
using IdentityServer4.Saml.Models;
using IdentityServer4.Saml.Services.Interfaces;
using IdentityServer4.Saml.Validation.Interfaces;
using IdentityServer4.Saml.Validation.Models;
using System;
using System.Threading.Tasks;

namespace IdentityServer4.Saml.Validation.Validators
{
    internal class Saml2LogoutRequestValidator : ValidatorDecorator
    {
        private readonly ISamlTimeComparer timeComparer;

        /// <summary>
        /// Slack given to the time comparer when judging NotOnOrAfter.
        /// </summary>
        private readonly int timeComparisonTolerance;

        public Saml2LogoutRequestValidator(
            ISamlTimeComparer timeComparer,
            int timeComparisonTolerance,
            IValidator validator)
            : base(validator)
        {
            this.timeComparer = timeComparer ?? throw new ArgumentNullException(nameof(timeComparer));
            this.timeComparisonTolerance = timeComparisonTolerance;
        }

        public override async Task<SamlValidationResult> Validate()
        {
            var result = await base.Validate();
            if (result.IsError)
            {
                return result;
            }

            var message = result.ValidatedMessage;

            // Checked before parsing, so when the option demands a user, an anonymous caller is
            // refused without the request being read.
            if (!message.Subject.IsAuthenticated() && message.Options.Authentication.RequireAuthenticatedUserForSignOutMessage)
            {
                return Invalid(message, "Invalid SAML Request", "User is anonymous. Ignoring end session parameters");
            }

            Saml2Request request;
            try
            {
                request = new Saml2Request(message.DecodedRawSamlMessage);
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
                return Invalid(message, "Invalid SAML Request", "Missing SAMLRequest ID");
            }

            if (string.IsNullOrWhiteSpace(request.Issuer?.Id))
            {
                return Invalid(message, "Invalid SAML Request", "SAMLRequest is missing issuer");
            }

            // NotOnOrAfter is optional; only when present must it parse and not lie in the past.
            if (!string.IsNullOrWhiteSpace(request.NotOnOrAfter))
            {
                if (string.IsNullOrWhiteSpace(request.NotOnOrAfter) || !DateTime.TryParse(request.NotOnOrAfter, out var notOnOrAfter))
                {
                    return Invalid(message, "Invalid SAML Request", $"SAMLRequest has invalid NotOnOrAfter value");
                }

                if (timeComparer.IsPast(notOnOrAfter, timeComparisonTolerance))
                {
                    return Invalid(message, "Invalid SAML Request", $"SAMLRequest has expired. NotOnOrAfter: {notOnOrAfter.ToUniversalTime()}");
                }
            }

            if (string.IsNullOrWhiteSpace(request.NameId?.Value))
            {
                return Invalid(message, "Invalid SAML Request", "LogoutRequest is missing name ID");
            }

            // Email-address name IDs are refused because the name ID is compared with the subject
            // id further down.
            if (request.NameId.Format?.ToString() == "urn:oasis:names:tc:SAML:1.1:nameid-format:emailAddress")
            {
                return Invalid(message, "Invalid SAML Request", "Invalid SAML Logout NameID Format. Please use a format that uses the IdentityServer subject.");
            }

            // A missing reason is accepted; otherwise only the user-initiated logout reason
            // passes.
            if (!string.IsNullOrEmpty(request.Reason) && request.Reason != "urn:oasis:names:tc:SAML:2.0:logout:user")
            {
                return Invalid(message, "Unsupported SAML Request", "Only user requested logout supported");
            }

            string subjectId = null;

            try
            {
                // GetSubjectId throws InvalidOperationException when the principal has no subject
                // claim; that case is treated as no user.
                subjectId = message.Subject?.GetSubjectId();
            }
            catch(InvalidOperationException)
            {
            }

            if (subjectId == null && message.Options.Authentication.RequireAuthenticatedUserForSignOutMessage)
            {
                return Invalid(message, "Invalid SAML Request", "Logout request received but no user authenticated.");
            }

            // With no user and the option off, the name ID is not compared. With a user, it must
            // equal the subject id exactly; for example, NameID alice against subject bob fails.
            if (subjectId != null && subjectId != request.NameId.Value)
            {
                return Invalid(message, "Invalid SAML Request", "Logout request made for user not currently signed in.");
            }

            message.Message = request;

            return new SamlValidationResult(message);
        }
    }
}
