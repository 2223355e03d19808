/*
 * Serializes SamlEndpoint values by converting them to and from SamlEndpointLite. The factory
 * hands out an inner converter that delegates all JSON work for the entity to the same serializer
 * options.
 */
#nullable enable

using Cydetra.AspNetCore.Authentication.Saml2p;
using Cydetra.Saml.DuendeIdentityServer.DynamicProviders.Serializers.Entities;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Cydetra.Saml.DuendeIdentityServer.DynamicProviders.Serializers
{
    public class SamlEndpointConverter
        : JsonConverterFactory
    {
        public override bool CanConvert(Type typeToConvert)
            => typeToConvert == typeof(SamlEndpoint);

        /// <summary>
        /// Returns a new converter on each call; it holds no state, and CanConvert limits it to
        /// SamlEndpoint.
        /// </summary>
        public override JsonConverter CreateConverter(Type typeToConvert, JsonSerializerOptions options)
            => new InnerConverter();

        #nullable disable

        private sealed class InnerConverter
            : JsonConverter<SamlEndpoint>
        {
            /// <summary>
            /// A JSON null yields a null endpoint, because ToEndpoint is skipped when
            /// deserialization returns null.
            /// </summary>
            public override SamlEndpoint Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
                => JsonSerializer.Deserialize<SamlEndpointLite>(ref reader, options)?.ToEndpoint();

            public override void Write(Utf8JsonWriter writer, SamlEndpoint value, JsonSerializerOptions options)
            {
                var o = new SamlEndpointLite(value);
                JsonSerializer.Serialize(writer, o, options);
            }
        }

        #nullable enable
    }
}
