using System;
using Microsoft.AspNetCore.Authentication.OpenIdConnect;
using Newtonsoft.Json;
using Cydetra.DynamicAuthenticationProviders.Serializers.Entities;

namespace Cydetra.DynamicAuthenticationProviders.Serializers;

/// <summary>
/// Writes and reads OpenID Connect options through their lite form, which holds only settings.
/// </summary>
public class OpenIdConnectOptionsConverter : JsonConverter
{
	public override bool CanConvert(Type objectType)
	{
		return objectType == typeof(OpenIdConnectOptions);
	}

	public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
	{
		// A null value gives a lite form with nothing set.
		serializer.Serialize(writer, new OpenIdConnectOptionsLite(value as OpenIdConnectOptions));
	}

	public override object? ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
	{
		// A JSON null deserializes to a null lite form, so the result is null instead of options.
		return serializer.Deserialize<OpenIdConnectOptionsLite>(reader)?.ToOptions();
	}
}
