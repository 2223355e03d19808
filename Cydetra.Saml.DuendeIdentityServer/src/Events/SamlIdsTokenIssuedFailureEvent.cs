/*
 * Wraps a SAML token-issuance failure event as an IdentityServer failure event, copying its name,
 * client, endpoint, subject and error fields.
 */
using System.Text.Json.Serialization;
using Duende.IdentityServer;
using Duende.IdentityServer.Events;
using Cydetra.Saml.Events;

namespace Cydetra.Saml.DuendeIdentityServer.Events
{
    /// <summary>
    /// Raised when something goes wrong while issuing a token
    /// </summary>
    internal class SamlIdsTokenIssuedFailureEvent : TokenIssuedFailureEvent
    {
        public SamlIdsTokenIssuedFailureEvent(SamlTokenIssuedFailureEvent ev)
        {
            Name = ev.Name;
            ClientId = ev.ClientId;
            ClientName = ev.ClientName;
            Endpoint = ev.Endpoint;
            SubjectId = ev.SubjectId;
            // Error values are copied exactly as given, with no translation of codes.
            Error = ev.Error;
            ErrorDescription = ev.ErrorDescription;
        }
    }
}
