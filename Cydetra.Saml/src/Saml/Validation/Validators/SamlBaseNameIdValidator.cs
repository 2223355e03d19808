using System;
using System.Collections.Generic;
using System.Security.Claims;
using System.Threading.Tasks;

using Microsoft.IdentityModel.Tokens.Saml2;

using Cydetra.Saml.Exceptions;
using Cydetra.Saml.Models;
using Cydetra.Saml.Services;

namespace Cydetra.Saml.Validation.Validators
{
    /// <summary>
    /// Base for a validator that decorates a <see cref="_validator">validator</see> and validates the NameId in the SAML
    /// message contains a NameId that exists on the current user
    /// </summary>
    internal abstract class SamlBaseNameIdValidator : ValidatorDecorator
    {
        private readonly ISamlNameIdService nameIdService;
        private readonly bool requireAuthenticatedUser;

        /// <summary>
        /// Get the name id for the current user
        /// </summary>
        protected abstract Task<Saml2NameIdentifier> GetUserNameId(ValidatedSamlMessage message);

        /// <summary>
        /// Get the claims for the current user
        /// </summary>
        protected abstract Task<IList<Claim>> GetUserClaims(ValidatedSamlMessage message);

        /// <summary>
        /// Construct a BaseNameIdValidator
        /// </summary>
        /// <param name="nameIdService">The service used to validate name ids</param>
        /// <param name="requireAuthenticatedUser">Is an authenticated user required</param>
        /// <param name="validator">The inner validator to call</param>
        protected SamlBaseNameIdValidator(ISamlNameIdService nameIdService, bool requireAuthenticatedUser,
            IValidator validator) : base(validator)
        {
            this.nameIdService = nameIdService ?? throw new ArgumentNullException(nameof(nameIdService));
            this.requireAuthenticatedUser = requireAuthenticatedUser;
        }

        /// <inheritdoc />
        public override async Task<SamlValidationResult> Validate()
        {
            SamlValidationResult validatedMessage = await base.Validate();
            if (validatedMessage.IsError)
            {
                return validatedMessage;
            }

            ValidatedSamlMessage message = validatedMessage.ValidatedMessage!;
            var samlMessage = message.Message;
            // Only SamlRequest messages are accepted. Anything else is a wiring error, so it
            // throws, and the decorator must be placed after the one that sets Message.
            if (samlMessage is not SamlRequest request)
            {
                throw new ValidatorException();
            }

             if (string.IsNullOrWhiteSpace(request.NameId?.Value))
            {
                return Invalid(message, "Invalid SAML Request", "SAMLRequest is missing name ID.");
            }

            Saml2NameIdentifier? subjectNameId = null;
            try
            {
                // When no authenticated user is required, a lookup failure is ignored and the user
                // match below is skipped.
                subjectNameId = await GetUserNameId(message);
            }
            catch (Exception exception)
            {
                if (requireAuthenticatedUser)
                {
                    return Invalid(message, "Invalid SAML Request", $"Failed to find current user\n{exception}");
                }
            }

            if (subjectNameId == null && requireAuthenticatedUser)
            {
                return Invalid(message, "Invalid SAML Request", "SAMLRequest received but no user authenticated");
            }

            if (subjectNameId != null)
            {
                // The name ID is compared only when a current user was found, so an anonymous
                // request passes when authentication is optional.
                var claims = await GetUserClaims(message);
                if (claims == null)
                {
                    return Invalid(message, "Invalid SAML Request", "Failed to find user claims");
                }

                if (!nameIdService.IsCurrentUser(subjectNameId.Value, request.NameId.Value, claims,
                        request.NameId.Format?.ToString()))
                {
                    string logDescription = $"Requested logout for user: '{request.NameId.Value}'. Currently logged in user: '{subjectNameId.Value}'";

                    return Invalid(message, "Invalid SAML Request", "SAMLRequest made for a user not currently signed in", logDescription);
                }
            }

            // The inner result is returned as is; this validator never changes the message.
            return validatedMessage;
        }
    }
}
