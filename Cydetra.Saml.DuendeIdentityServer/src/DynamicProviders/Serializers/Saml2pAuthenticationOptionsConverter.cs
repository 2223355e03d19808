/*
 * Lets System.Text.Json read and write Saml2pAuthenticationOptions through the
 * Saml2pAuthenticationOptionsLite entity. Writing wraps the options in that entity and serializes
 * it; reading deserializes the entity and turns it back into options with ToOptions.
 */
#nullable enable

using Cydetra.AspNetCore.Authentication.Saml2p;
using Cydetra.Saml.DuendeIdentityServer.DynamicProviders.Serializers.Entities;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Cydetra.Saml.DuendeIdentityServer.DynamicProviders.Serializers
{
    public class Saml2pAuthenticationOptionsConverter
        : JsonConverterFactory
    {
        /// <summary>
        /// Matches only this exact type, so the Lite entity is serialized normally even when this
        /// factory sits in the same options passed inward.
        /// </summary>
        public override bool CanConvert(Type typeToConvert)
            => typeToConvert == typeof(Saml2pAuthenticationOptions);

        public override JsonConverter CreateConverter(Type typeToConvert, JsonSerializerOptions options)
            => new InnerConverter();

        #nullable disable

        private sealed class InnerConverter
            : JsonConverter<Saml2pAuthenticationOptions>
        {
            /// <summary>
            /// A JSON null gives back null, since ToOptions runs only on a non-null entity.
            /// </summary>
            public override Saml2pAuthenticationOptions Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
                => JsonSerializer.Deserialize<Saml2pAuthenticationOptionsLite>(ref reader, options)?.ToOptions();

            public override void Write(Utf8JsonWriter writer, Saml2pAuthenticationOptions value, JsonSerializerOptions options)
            {
                var o = new Saml2pAuthenticationOptionsLite(value);
                JsonSerializer.Serialize(writer, o, options);
            }
        }

        #nullable enable
    }
}
