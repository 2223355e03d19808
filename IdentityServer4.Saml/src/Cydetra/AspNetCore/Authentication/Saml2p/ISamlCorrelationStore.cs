/*
 * Keeps track of outgoing SAML requests so a later response can be matched to its request. Each
 * entry is scoped to an identity provider entity ID and handled through a CookieBuilder, with the
 * HTTP response for writing and the HTTP request for reading.
 */
using Microsoft.AspNetCore.Http;
using Cydetra.IdentityModel.Metadata;
using System.Threading.Tasks;

namespace Cydetra.AspNetCore.Authentication.Saml2p
{
    public interface ISamlCorrelationStore
    {
        Task Add(HttpResponse response, SamlRequestCorrelationMessage requestCorrelationMessage, CookieBuilder cookieBuilder, EntityId idpEntityId);

        /// <summary>
        /// Looks up a stored request by the InResponseTo value of an incoming message, reading from
        /// the current request.
        /// </summary>
        Task<SamlRequestCorrelationMessage> Get(string inResponseTo, HttpRequest request, CookieBuilder cookieBuilder, EntityId idpEntityId);

        Task Remove(string inResponseTo, HttpResponse response, CookieBuilder cookieBuilder, EntityId idpEntityId);
    }
}
