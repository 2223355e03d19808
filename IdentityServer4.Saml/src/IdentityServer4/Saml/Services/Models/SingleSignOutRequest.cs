namespace IdentityServer4.Saml.Services.Models
{
    /// <summary>
    /// Model object containing request data for a SAML SLO request
    /// </summary>
    public class SingleSignOutRequest
    {
        /// <summary>
        /// The binding type
        /// </summary>
        public string BindingType { get; }
        
        /// <summary>
        /// The request data (either url or HTML form)
        /// </summary>
        public string Request { get; }
        
        /// <summary>
        /// The origin
        /// </summary>
        public string Origin { get; }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="SingleSignOutRequest"/> class.
        /// </summary>
        /// <param name="bindingType">Type of the binding.</param>
        /// <param name="request">The request.</param>
        /// <param name="origin">The origin.</param>
        public SingleSignOutRequest(string bindingType, string request, string origin)
        {
            // For Redirect, Request is the full URL; for POST, it is the form HTML. Origin is the
            // endpoint's origin for either binding.
            BindingType = bindingType;
            Request = request;
            Origin = origin;
        }
    }
}
