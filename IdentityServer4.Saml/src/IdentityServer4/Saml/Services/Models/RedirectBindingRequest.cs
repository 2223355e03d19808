namespace IdentityServer4.Saml.Services.Models
{
    /// <summary>
    /// Model object for containing all the information required to construct a HTTP-Redirect binding request.
    /// </summary>
    public class RedirectBindingRequest : BindingRequest
    {
    }
}
