/*
 * Checks that a SAML message parsed by an inner validator was issued by the expected identity
 * provider, and for logout requests works out where the logout response must go. Validate first
 * awaits the decorated chain and passes any error through untouched. On success it reads the typed
 * message that an inner decorator placed in ValidatedMessage. Only SamlRequest, SamlResponse and
 * SamlArtifactResolutionRequest messages are accepted, and the issuer Id must equal the provider's
 * EntityId. On a match the provider is stored on the validated message, where later steps such as
 * artifact signature checking read it.
 */
using System;
using System.Threading.Tasks;

using Cydetra.Saml.Models;
using Cydetra.Saml.Services;
#nullable enable

namespace Cydetra.Saml.Validation.Validators
{
    /// <summary>
    /// Decorates a <see cref="_validator">validator</see> and validates the <see cref="IdentityProvider"/> that created the request
    /// </summary>
    internal class IdentityProviderValidator : ValidatorDecorator
    {
        /// <summary>
        /// The provider that every accepted message's issuer must match; it is attached to the
        /// message once the match succeeds.
        /// </summary>
        private readonly IdentityProvider _identityProvider;
        /// <summary>
        /// Null when the two-argument constructor is used, so every LogoutRequest then fails,
        /// because the null-conditional lookup below yields null.
        /// </summary>
        private readonly ISamlEndpointService? _endpointService;

        /// <summary>
        /// Construct an IdentityProviderValidator instance
        /// </summary>
        /// <param name="identityProvider">The identity provider that made the request</param>
        /// <param name="validator">The inner validator to call</param>
        public IdentityProviderValidator(IdentityProvider identityProvider, IValidator validator) : base(validator)
        {
            _identityProvider = identityProvider ?? throw new ArgumentNullException(nameof(identityProvider));
        }

        /// <summary>
        /// Construct an IdentityProviderValidator instance
        /// </summary>
        /// <param name="identityProvider">The identity provider that made the request</param>
        /// <param name="endpointService">The endpoint service to use to get the response destination</param>
        /// <param name="validator">The inner validator to call</param>
        public IdentityProviderValidator(IdentityProvider identityProvider, ISamlEndpointService endpointService, IValidator validator) : base(validator)
        {
            _identityProvider = identityProvider ?? throw new ArgumentNullException(nameof(identityProvider));
            _endpointService = endpointService ?? throw new ArgumentNullException(nameof(endpointService));
        }

        /// <inheritdoc />
        public override async Task<SamlValidationResult> Validate()
        {
            // Inner decorators run first, so by this point the message has already been parsed and
            // its Issuer checked for presence.
            SamlValidationResult result = await base.Validate();
            if (result.IsError)
            {
                return result;
            }

            ValidatedSamlMessage validatedMessage = result.ValidatedMessage!;

            string messageType;
            string badRequestMessage;
            // The two labels only shape the error texts; for a SamlResponse, a mismatch reads
            // 'Invalid SAMLResponse issuer'.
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
                return Invalid(validatedMessage, "Unsupported SAML Request", "Unable to verify SAML message IdentityProvider");
            }

            // This is an ordinal string comparison, so an issuer that differs only in case or by a
            // trailing slash is rejected.
            if (validatedMessage.Message.Issuer!.Id != _identityProvider.EntityId)
            {
                return Invalid(validatedMessage, badRequestMessage, $"Invalid {messageType} issuer", $"Received message issuer: '{validatedMessage.Message.Issuer.Id}'. Expected: '{_identityProvider.EntityId}'");
            }

            // Set only after the issuer matches, so a message that failed the check never carries
            // the provider.
            validatedMessage.IdentityProvider = _identityProvider;

            // Only logout requests need a response destination; other message types return without
            // touching the endpoint service.
            if (validatedMessage.Message.Type == "LogoutRequest")
            {
                try
                {
                    var responseDestination = _endpointService?.GetSloEndpoint(_identityProvider.SingleLogoutService);
                    // ReSharper disable once PossibleNullReferenceException
                    if (responseDestination == null)
                    {
                        return Invalid(validatedMessage, "Invalid Identity Provider", "Unable to determine correct SLO endpoint");
                    }

                    // ReSharper disable once PossibleNullReferenceException
                    validatedMessage.ResponseDestination = responseDestination;
                }
                catch (ArgumentException exception)
                {
                    // An ArgumentException from the endpoint lookup becomes an invalid result
                    // carrying the exception text, rather than escaping Validate.
                    return Invalid(validatedMessage, "Invalid Identity Provider", exception.Message);
                }
            }

            return new SamlValidationResult(validatedMessage);
        }
    }
}
