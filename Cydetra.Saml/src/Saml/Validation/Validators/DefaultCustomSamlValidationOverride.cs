/*
 * Sealed subclass that adds nothing, so BaseCustomSamlValidationOverride behavior applies
 * unchanged.
 */
using Microsoft.AspNetCore.Http;

namespace Cydetra.Saml.Validation.Validators
{
    public sealed class DefaultCustomSamlValidationOverride : BaseCustomSamlValidationOverride
    {
    }
}
