using System.Security.Claims;
using Cydetra.Saml.Models;
using Cydetra.Saml.Validation.Errors;

namespace Cydetra.Saml.Validation;

/// <summary>
/// The outcome of the checks on a context: it fails when any error is not ignored. The validated
/// message carries the subject with the identity read from the response's assertion.
/// </summary>
public class SamlMessageValidationResult
{
    public SamlMessageValidationResult(ISamlMessageValidationContext context)
    {
        Errors = context.Errors;

        var subject = context.Subject;
        if (context.SamlMessage is SamlResponse { Identity: not null } response)
        {
            if (subject == null)
            {
                subject = new ClaimsPrincipal(response.Identity);
            }
            else
            {
                subject.AddIdentity(response.Identity);
            }
        }

        ValidatedMessage = new ValidatedSamlMessage
        {
            RawUrl = context.RawUrl,
            RelayState = context.RelayState,
            SignatureAlgorithm = context.SignatureAlgorithm,
            Signature = context.Signature,
            BindingType = context.BindingType,
            EntityId = context.EntityId,
            RawSamlMessage = context.RawSamlMessage,
            DecodedRawSamlMessage = context.DecodedRawSamlMessage,
            IdentityProvider = context.IdentityProvider,
            Subject = subject,
            Message = context.SamlMessage
        };
    }

    public IReadOnlyList<SamlMessageValidationError> Errors { get; }

    public bool IsError => Errors.Any(x => !x.Ignore);

    public ValidatedSamlMessage ValidatedMessage { get; }
}
