/*
 * Flattens a scheme into a storable row by copying its name, display name and handler type and
 * turning its options object into a JSON string with the supplied serializer settings.
 */
using System;
using Newtonsoft.Json;
using Cydetra.DynamicAuthenticationProviders.Stores;

namespace Cydetra.DynamicAuthenticationProviders.EntityFramework
{
    public class SerializedDynamicAuthenticationScheme
    {
        /// <summary>
        /// EF Core uses this parameterless constructor to materialize rows it reads.
        /// </summary>
        public SerializedDynamicAuthenticationScheme()
        {
        }

        public SerializedDynamicAuthenticationScheme(DynamicAuthenticationScheme scheme, JsonSerializerSettings serializerSettings)
        {
            this.Name = scheme.Name;
            this.DisplayName = scheme.DisplayName;
            this.HandlerType = scheme.HandlerType;
            this.Options = JsonConvert.SerializeObject(scheme.Options, serializerSettings);
        }

        public string Name { get; set; } = default!;

        public string? DisplayName { get; set; }

        public Type HandlerType { get; set; } = default!;

        public string Options { get; set; } = default!;
    }
}
