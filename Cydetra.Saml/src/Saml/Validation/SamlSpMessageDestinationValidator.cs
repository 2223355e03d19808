/*
 * Checks that the Destination of an incoming SAML request, response or artifact resolve message
 * matches the service provider endpoint that should have received it. The runtime message class
 * picks the wording used in errors, while the message's Type string picks which endpoint the
 * options compute from the current HTTP context. Destination is compared only when the options
 * require it or the message carries one.
 */
using Microsoft.AspNetCore.Http;
using Cydetra.Saml.Configuration;
using Cydetra.Saml.Models;
using System;
using System.Net.Http.Headers;
using System.Net.Http;
using System.Threading.Tasks;

namespace Cydetra.Saml.Validation
{
    public class SamlSpMessageDestinationValidator : ISamlMessageDestinationValidator
    {
        private readonly IHttpContextAccessor httpContextAccessor;
        private readonly SamlSpOptions options;

        public SamlSpMessageDestinationValidator(IHttpContextAccessor httpContextAccessor,
            SamlSpOptions options)
        {
            this.httpContextAccessor = httpContextAccessor ?? throw new ArgumentNullException(nameof(httpContextAccessor));
            this.options = options ?? throw new ArgumentNullException(nameof(options));
        }

        /// <summary>
        /// Returns an already completed task, because no step awaits anything. Failures come back
        /// as invalid results, and only a null message throws.
        /// </summary>
        public Task<SamlValidationResult> Validate(ValidatedSamlMessage message)
        {
            if (message == null)
            {
                throw new ArgumentNullException(nameof(message));
            }

            string samlMessageType;
            string validationFailure;

            string expectedDestination = null;
            switch (message.Message)
            {
                case SamlRequest _ :
                    samlMessageType = "SAMLRequest";
                    validationFailure = "Invalid SAML Request";
                    break;
                   
                case SamlResponse _:
                    samlMessageType = "SAMLResponse";
                    validationFailure = "Invalid SAML Response";
                    break;
				
				case SamlArtifactResolutionRequest _:
					samlMessageType = "ArtifactResolve";
					validationFailure = "Invalid SAML ArtifactResolve Request";
					break;

                default:
                    return Task.FromResult(Invalid(message, "Unsupported SAML Request", "Invalid message type"));
            }

            // A Destination that is present is always checked, even when it is not required. When
            // one is required and absent, the message fails.
            if (options.RequireSamlMessageDestination || message.Message.Destination != null)
            {
                if (message.Message.Destination == null)
                {
                    return Task.FromResult(Invalid(message, validationFailure, $"{samlMessageType} is missing Destination"));
                }
                // A Type outside these cases leaves expectedDestination null, so any Destination
                // that is present fails the comparison below.
                switch (message.Message.Type)
                {
                    case "Response":
                        expectedDestination = options.GetSamlSpAcsEndpoint(httpContextAccessor.HttpContext);
                        break;

                    case "LogoutResponse":
                    case "LogoutRequest":
                        expectedDestination = options.GetSamlSloEndpoint(httpContextAccessor.HttpContext);
                        break;

					case "ArtifactResolve":
						expectedDestination = options.GetSamlArsEndpoint(httpContextAccessor.HttpContext);
						break;
				}

                // The match is an ordinal comparison on OriginalString, so a difference in case or
                // a trailing slash makes the values unequal even when they name the same endpoint.
                if (!string.Equals(message.Message.Destination.OriginalString, expectedDestination, StringComparison.Ordinal))
                {
                    return Task.FromResult(Invalid(message, validationFailure, $"{samlMessageType} has invalid Destination", $"Received message destination: '{message.Message.Destination.OriginalString}'. Expected: '{expectedDestination}'"));
                }
            }

            return Task.FromResult(new SamlValidationResult(message));
        }

        /// <summary>
        /// Shared helper for the failure paths. debugDetails carries the received and expected
        /// values so they can be logged separately at debug level.
        /// </summary>
        internal SamlValidationResult Invalid(ValidatedSamlMessage request, string error, string errorDescription = null, string debugDetails = null)
        {
            return new SamlValidationResult(request, error, errorDescription, debugDetails);
        }
    }
}
