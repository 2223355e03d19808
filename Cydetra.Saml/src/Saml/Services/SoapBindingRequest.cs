namespace Cydetra.Saml.Services
{
    /// <summary>
    /// Represents a SOAP message.
    /// </summary>
    public class SoapBindingRequest : BindingRequest
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SoapBindingRequest"/> class.
        /// </summary>
        public SoapBindingRequest()
        {
        }

    }
}
