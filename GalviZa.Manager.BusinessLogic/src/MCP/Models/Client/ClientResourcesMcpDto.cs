/*
 * Lists the identity-resource and API scope names assigned to a client.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Text.Json.Serialization;

namespace GalviZa.Manager.BusinessLogic.MCP.Models.Client
{
    public class ClientResourcesMcpDto
    {
        /// <summary>
        /// WhenWritingNull makes System.Text.Json omit this property when the list is null; an
        /// empty list is still written as [].
        /// </summary>
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        [Description("Identity Resources assigned to the client")]
        public List<string>? IdentityResourcesScopes { get; set; }

        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        [Description("Protected Resources assigned to the client")]
        public List<string>? ProtectedResourcesScopes { get; set; }
    }
}
