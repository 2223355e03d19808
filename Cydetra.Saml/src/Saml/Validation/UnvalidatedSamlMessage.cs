using System.Collections.Specialized;
using System.Security.Claims;
using Cydetra.Saml.Configuration;
using Cydetra.Saml.Models;

namespace Cydetra.Saml.Validation;

/// <summary>
/// A received message as it arrived, before decoding.
/// </summary>
public class UnvalidatedSamlMessage
{
    /// <summary>
    /// Parameters holds the query or form values as received. Nothing here has been decoded or
    /// checked.
    /// </summary>
    public NameValueCollection Parameters { get; set; }
    public string BindingType { get; set; }
    public string EntityId { get; set; }
    public string RawUrl { get; set; }
    public ClaimsPrincipal Subject { get; set; }
    public IdentityProvider IdentityProvider { get; set; }
    public SamlOptions SamlOptions { get; set; }
}
