/*
 * Holds one SAML message as it moves through the validator chain: SamlRequestValidator fills the
 * raw parameters, binding, URL, entity ID and base URL, and later validators add the parsed
 * Message, Client, ServiceProvider and ResponseDestination.
 */
using IdentityServer4.Saml.Configuration;
using IdentityServer4.Saml.Models;
using IdentityServer4.Validation;

namespace IdentityServer4.Saml.Validation.Models
{
    public class ValidatedSamlMessage : ValidatedRequest
    {
        public string RawUrl { get; set; }
        public string RelayState { get; set; }
        public string SignatureAlgorithm { get; set; }
        public string Signature { get; set; }
        public string BindingType { get; set; }
        public string EntityId { get; set; }
        public string BaseUrl { get; set; }
        public IdentityProvider IdentityProvider { get; set; }
        public string RawSamlMessage { get; set; }
        public string DecodedRawSamlMessage { get; set; }
        public ServiceProvider ServiceProvider { get; set; }
        public Service ResponseDestination { get; set; }
        public Saml2Message Message { get; set; }


    }
}
