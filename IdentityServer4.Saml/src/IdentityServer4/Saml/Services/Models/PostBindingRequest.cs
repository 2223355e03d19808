namespace IdentityServer4.Saml.Services.Models
{
    /// <summary>
    /// Model object for containing all the information required to construct a HTTP-POST binding request.
    /// </summary>
    public class PostBindingRequest : BindingRequest
    {
        /// <summary>
        /// Gets or sets the destination.
        /// </summary>
        /// <value>
        /// The destination.
        /// </value>
        public string Destination { get; set; }
    }
}
