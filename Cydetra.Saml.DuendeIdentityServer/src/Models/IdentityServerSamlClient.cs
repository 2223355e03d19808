/*
 * Presents an IdentityServer client as a SAML client. The constructor copies four identifying
 * fields and keeps the whole client as JSON. ToClient only allows that JSON to be turned back into
 * the IdentityServer client type.
 */
using System;
using Duende.IdentityServer.Models;
using Cydetra.Saml.Models;

namespace Cydetra.Saml.DuendeIdentityServer.Models
{
    /// <summary>
    /// IdentityServer Saml Client
    /// </summary>
    /// <seealso cref="SamlClient" />
    public class IdentityServerSamlClient : SamlClient
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="IdentityServerSamlClient" /> class.
        /// </summary>
        /// <param name="client">The client.</param>
        /// <exception cref="System.ArgumentNullException">client</exception>
        public IdentityServerSamlClient(Duende.IdentityServer.Models.Client client)
        {
            if (client == null)
            {
                throw new ArgumentNullException(nameof(client));
            }

            ClientId = client.ClientId;
            ClientName = client.ClientName;
            ProtocolType = client.ProtocolType;
            AllowedScopes = client.AllowedScopes;

            // RawClient holds the full client as JSON, so any client setting beyond the four
            // copied above is kept only here.
            RawClient = System.Text.Json.JsonSerializer.Serialize(client);
        }

        public override T ToClient<T>()
        {
            // Any other requested type throws, since RawClient holds an IdentityServer client.
            if(typeof(T) != typeof(Duende.IdentityServer.Models.Client))
            {
                throw new InvalidOperationException($"Invalid requested type '{typeof(T)}'");
            }

            return base.ToClient<T>();
        }
    }
}
