using System.Security.Claims;
using Microsoft.AspNetCore.Http;
using Cydetra.Saml.Configuration;
using Cydetra.Saml.Models;
using Cydetra.Saml.Validation.Errors;

namespace Cydetra.Saml.Validation;

/// <summary>
/// A received message, decoded and parsed once, that every check reads and adds its errors to.
/// </summary>
public interface ISamlMessageValidationContext
{
    HttpContext HttpContext { get; }
    SamlOptions SamlOptions { get; }
    IdentityProvider IdentityProvider { get; }
    string EntityId { get; }
    string BindingType { get; }
    string RawUrl { get; }
    string RawSamlMessage { get; }
    string DecodedRawSamlMessage { get; }
    string RelayState { get; }
    string SignatureAlgorithm { get; }
    string Signature { get; }
    ClaimsPrincipal Subject { get; }
    SamlMessage SamlMessage { get; }
    IReadOnlyList<SamlMessageValidationError> Errors { get; }

    void AddError(SamlMessageValidationError error);
}
