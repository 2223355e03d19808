using System.Collections.Specialized;
using System.Security.Claims;
using Cydetra.Saml.Models;

namespace Cydetra.Saml.Validation;

/// <summary>
/// A received SAML message, filled in stage by stage as it passes the validators.
/// </summary>
public class ValidatedSamlMessage
{
    /// <summary>
    /// The received parameters (query or form).
    /// </summary>
    public NameValueCollection Raw { get; set; }
    public string RawUrl { get; set; }
    public string RootUrl { get; set; }
    public string RelayState { get; set; }
    public string SignatureAlgorithm { get; set; }
    public string Signature { get; set; }
    public string BindingType { get; set; }
    public string EntityId { get; set; }
    public string RawSamlMessage { get; set; }
    public string DecodedRawSamlMessage { get; set; }
    public IdentityProvider IdentityProvider { get; set; }
    public ServiceProvider ServiceProvider { get; set; }
    public SamlClient Client { get; set; }
    public ClaimsPrincipal Subject { get; set; }

    /// <summary>
    /// The endpoint, with its binding, that the reply to this message is sent to.
    /// </summary>
    public Service ResponseDestination { get; set; }
    public SamlMessage Message { get; set; }
}
