using System;
using System.Threading.Tasks;
using Cydetra.Saml.Configuration;
using Cydetra.Saml.Validation.Errors;

namespace Cydetra.Saml.Validation.Validators
{
    /// <summary>
    /// Wraps another validator and adds a destination check; the destination check runs only after
    /// the inner validator succeeds.
    /// </summary>
    internal class SamlSpDestinationValidator : ValidatorDecorator
    {
        private readonly ISamlMessageDestinationValidator messageDestinationValidator;

        public SamlSpDestinationValidator(
            ISamlMessageDestinationValidator messageDestinationValidator,
            IValidator validator
        )
            : base(validator)
        {
            this.messageDestinationValidator =
                messageDestinationValidator
                ?? throw new ArgumentNullException(nameof(messageDestinationValidator));
        }

        public override async Task<SamlValidationResult> Validate()
        {
            // The inner chain runs first so the destination check only ever sees a message that
            // already passed earlier validation.
            var result = await base.Validate();

            // An inner error is returned as is, so the destination validator never runs on a
            // failed message.
            if (result.IsError)
            {
                return result;
            }

            return await messageDestinationValidator.Validate(result.ValidatedMessage);
        }
    }

    /// <summary>
    /// Adds errors to the context instead of returning a result, so later validators can still run
    /// after a destination mismatch.
    /// </summary>
    internal class NewSamlSpDestinationValidator : ISamlMessageValidator
    {
        public Task Validate(ISamlMessageValidationContext validationContext)
        {
            if (validationContext == null)
            {
                throw new ArgumentNullException(nameof(validationContext));
            }

            var options = validationContext.SamlOptions as SamlSpOptions;

            if (options == null)
            {
                throw new ArgumentException("Saml Options not of Type SamlSpOptions");
            }

            // The expected URL is resolved before the Destination check, so an unsupported message
            // type throws even when no Destination is present.
            var expectedDestinationUrlString = validationContext.SamlMessage.Type switch
            {
                "Response" => options.GetSamlSpAcsEndpoint(validationContext.HttpContext),
                "LogoutResponse" => throw new NotImplementedException(),
                "LogoutRequest" => throw new NotImplementedException(),
                "ArtifactResolve" => throw new NotImplementedException(),
                _ => throw new NotImplementedException()
            };

            // When Destination is not required and is absent, the check is skipped. When
            // Destination is present, it is always checked, even if not required.
            if (
                options.RequireSamlMessageDestination
                || validationContext.SamlMessage.Destination != null
            )
            {
                // If Destination is required but null, the comparison below fails and a validation
                // error is added.
                var sentToUrlString = validationContext.SamlMessage.Destination?.OriginalString;

                // Absolute URL comparison as per SAML Spec:
                // The Destination attribute MUST contain a URI reference.  It is OPTIONAL in all SAML protocol message
                // types except <Response> messages.  When used, its value Value MUST contain the URI to which the sender
                // has instructed that the request be returned.  It is RECOMMENDED that requests be returned to the
                // originating address.  For signed protocol messages delivered using the HTTP POST or Artifact bindings,
                // the Destination XML attribute in the root SAML element of the protocol message MUST be present, MUST
                // contain the URL to which the sender has instructed the user agent to deliver the message.  The
                // recipient MUST then verify that the value matches the location at which the message has been received.
                if (!string.Equals(
                    sentToUrlString,
                    expectedDestinationUrlString,
                    StringComparison.Ordinal
                ))
                {
                    // Only Response messages map to an error type; any other type throws here.
                    SamlMessageValidationError error = validationContext.SamlMessage.Type switch
                    {
                        "Response" => new InvalidAssertionConsumerEndpoint(
                            typeof(NewSamlSpDestinationValidator),
                            options.EntityId,
                            sentToUrlString,
                            expectedDestinationUrlString
                        ),
                        "LogoutResponse" => throw new NotImplementedException(),
                        "LogoutRequest" => throw new NotImplementedException(),
                        "ArtifactResolve" => throw new NotImplementedException(),
                        _ => throw new NotImplementedException()
                    };

                    validationContext.AddError(error);
                }
            }

            return Task.CompletedTask;
        }
    }
}
