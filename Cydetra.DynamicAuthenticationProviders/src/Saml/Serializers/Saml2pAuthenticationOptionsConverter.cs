using System;
using Newtonsoft.Json;
using Cydetra.AspNetCore.Authentication.Saml2p;
using Cydetra.DynamicAuthenticationProviders.Saml.Serializers.Entities;

namespace Cydetra.DynamicAuthenticationProviders.Saml.Serializers;

/// <summary>
/// Writes and reads SAML2P options through their lite form, which holds only settings.
/// </summary>
public class Saml2pAuthenticationOptionsConverter : JsonConverter
{
	public override bool CanConvert(Type objectType)
	{
		return objectType == typeof(Saml2pAuthenticationOptions);
	}

	public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
	{
		// A null value gives a lite form with nothing set.
		serializer.Serialize(writer, new Saml2pAuthenticationOptionsLite(value as Saml2pAuthenticationOptions));
	}

	public override object? ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
	{
		// A JSON null deserializes to a null lite form, so the result is null instead of options.
		return serializer.Deserialize<Saml2pAuthenticationOptionsLite>(reader)?.ToOptions();
	}
}
