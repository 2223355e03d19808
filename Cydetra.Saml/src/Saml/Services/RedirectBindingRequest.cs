namespace Cydetra.Saml.Services
{
    /// <summary>
    /// Represents an HTTP Redirect request.
    /// </summary>
    public class RedirectBindingRequest : BindingRequest
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RedirectBindingRequest"/> class.
        /// </summary>
        public RedirectBindingRequest()
        {
        }
    }
}
