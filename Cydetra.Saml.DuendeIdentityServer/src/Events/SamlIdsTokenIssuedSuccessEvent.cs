/*
 * Wraps a SAML token-issuance success event as an IdentityServer success event by copying its
 * name, client, endpoint and subject fields.
 */
using System.Text.Json.Serialization;
using Duende.IdentityServer;
using Duende.IdentityServer.Events;
using Cydetra.Saml.Events;

namespace Cydetra.Saml.DuendeIdentityServer.Events
{
    /// <summary>
    /// Raised when a token is successfully issued
    /// </summary>
    internal class SamlIdsTokenIssuedSuccessEvent : TokenIssuedSuccessEvent
    {
        public SamlIdsTokenIssuedSuccessEvent(SamlTokenIssuedSuccessEvent ev)
        {
            // Only these five fields are carried over; other base properties keep their defaults.
            Name = ev.Name;
            ClientId = ev.ClientId;
            ClientName = ev.ClientName;
            Endpoint = ev.Endpoint;
            SubjectId = ev.SubjectId;
        }
    }
}
