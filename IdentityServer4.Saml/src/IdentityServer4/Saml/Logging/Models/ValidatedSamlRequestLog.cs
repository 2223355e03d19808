/*
 * Flattens a validated SAML request into loggable fields, and ToString serializes them with
 * LogSerializer. Client fields are copied only when a client is present. A subject contributes its
 * "sub" claim value, or "anonymous" when it has none. With no subject at all, SubjectId stays
 * null.
 */
using System.Collections.Generic;
using IdentityServer4.Saml.Validation.Models;
using IdentityServer4.Saml.Models;
using Microsoft.Extensions.Logging;
using IdentityServer4.Validation;

namespace IdentityServer4.Saml.Logging.Models
{
    internal class ValidatedSamlRequestLog
    {
        public string ClientId { get; set; }
        public string ClientName { get; set; }
        public string RedirectUri { get; set; }
        public IEnumerable<string> AllowedRedirectUris { get; set; }

        public string SubjectId { get; set; }
        public string BindingType { get; set; }
        public string RelayState { get; set; }
        public string SignatureAlgorithm { get; set; }

        /// <summary>
        /// The request itself must be non-null; only Client and Subject are null-checked.
        /// </summary>
        public ValidatedSamlRequestLog(ValidatedSamlMessage request)
        {
            if (request.Client != null)
            {
                ClientId = request.Client.ClientId;
                ClientName = request.Client.ClientName;
                AllowedRedirectUris = request.Client.RedirectUris;
            }

            if(request.Subject != null)
            {
                var subClaim = request.Subject.FindFirst("sub");

                if (subClaim != null)
                {
                    SubjectId = subClaim.Value;
                }
                else
                {
                    // Keeps a present subject without a "sub" claim distinguishable from a missing
                    // subject, which leaves SubjectId null.
                    SubjectId = "anonymous";
                }
            }

            BindingType = request.BindingType;
            RelayState = request.RelayState;
            SignatureAlgorithm = request.SignatureAlgorithm;
        }

        public override string ToString()
        {
            return LogSerializer.Serialize(this);
        }
    }
}
