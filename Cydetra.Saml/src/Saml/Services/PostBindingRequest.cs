namespace Cydetra.Saml.Services
{
    /// <summary>
    /// Represents an HTTP POST request
    /// </summary>
    public class PostBindingRequest : BindingRequest
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PostBindingRequest"/> class.
        /// </summary>
        public PostBindingRequest()
        {
        }

        /// <summary>
        /// Gets or sets the message destination
        /// </summary>
        public string Destination { get; set; }
    }
}
