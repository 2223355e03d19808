/*
 * Captures a single sign-on response for logging, and ToString serializes it with LogSerializer.
 * Request fields are read with null-conditional access, so a null request or client just leaves
 * them empty.
 */
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using IdentityServer4.Saml.Generators.Models;
using IdentityServer4.Saml.Validation.Models;
using IdentityServer4.Extensions;

namespace IdentityServer4.Saml.Logging.Models
{
    internal class SingleSignOnResponseLog
    {
        public string SubjectId { get; set; }
        public string ClientId { get; set; }
        public string RedirectUri { get; set; }
        public string BindingType { get; set; }
        public string RelayState { get; set; }

        public string Error { get; set; }
        public string ErrorDescription { get; set; }

        public SingleSignOnResponseLog(ValidatedSamlMessage request, GeneratedMessage response)
        {
            ClientId = request?.Client?.ClientId;
            SubjectId = request?.Subject?.GetSubjectId();
            BindingType = request?.BindingType;
            RelayState = request?.RelayState;
            // The response, unlike the request, is dereferenced directly and must not be null.
            Error = response.Error;
            ErrorDescription = response.ErrorDescription;
        }

        public override string ToString()
        {
            return LogSerializer.Serialize(this);
        }
    }
}
