using System.Security.Claims;
using Microsoft.AspNetCore.Http;
using Cydetra.Saml.Configuration;
using Cydetra.Saml.Models;
using Cydetra.Saml.Validation.Errors;

namespace Cydetra.Saml.Validation;

/// <summary>
/// All properties are set once at creation. Only the error list grows during validation.
/// </summary>
public class SamlMessageValidationContext : ISamlMessageValidationContext
{
    private readonly List<SamlMessageValidationError> errors = new();

    public HttpContext HttpContext { get; init; }
    public SamlOptions SamlOptions { get; init; }
    public IdentityProvider IdentityProvider { get; init; }
    public string EntityId { get; init; }
    public string BindingType { get; init; }
    public string RawUrl { get; init; }
    public string RawSamlMessage { get; init; }
    public string DecodedRawSamlMessage { get; init; }
    public string RelayState { get; init; }
    public string SignatureAlgorithm { get; init; }
    public string Signature { get; init; }
    public ClaimsPrincipal Subject { get; init; }
    public SamlMessage SamlMessage { get; init; }
    /// <summary>
    /// The list is exposed read-only, so AddError is the only way to add to it.
    /// </summary>
    public IReadOnlyList<SamlMessageValidationError> Errors => errors;

    /// <summary>
    /// Null is refused when adding, so Errors never holds null.
    /// </summary>
    public void AddError(SamlMessageValidationError error) => errors.Add(error ?? throw new ArgumentNullException(nameof(error)));
}
