using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Cydetra.AspNetCore.Authentication.Saml2p;

namespace Cydetra.DynamicAuthenticationProviders.Saml.Serializers;

/// <summary>
/// A SAML endpoint has no setters: it is written as { Endpoint, BindingType } and rebuilt through
/// its constructor.
/// </summary>
public class SamlEndpointConverter : JsonConverter
{
	public override bool CanConvert(Type objectType)
	{
		return objectType == typeof(SamlEndpoint);
	}

	public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
	{
		var endpoint = (SamlEndpoint)value!;
		writer.WriteStartObject();
		writer.WritePropertyName(nameof(SamlEndpoint.Endpoint));
		// OriginalString keeps the URI text as it was given, relative or absolute, so the
		// constructor gets the same string back.
		writer.WriteValue(endpoint.Endpoint.OriginalString);
		writer.WritePropertyName(nameof(SamlEndpoint.BindingType));
		// BindingType goes through the serializer, so the same converters and enum settings apply
		// when it is written and when it is read.
		serializer.Serialize(writer, endpoint.BindingType);
		writer.WriteEndObject();
	}

	public override object? ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
	{
		// A JSON null means no endpoint; JObject.Load would throw on it.
		if (reader.TokenType == JsonToken.Null)
		{
			return null;
		}

		var json = JObject.Load(reader);
		return new SamlEndpoint(
			json.Value<string>(nameof(SamlEndpoint.Endpoint)),
			json[nameof(SamlEndpoint.BindingType)]!.ToObject<SamlBindingTypes>(serializer));
	}
}
