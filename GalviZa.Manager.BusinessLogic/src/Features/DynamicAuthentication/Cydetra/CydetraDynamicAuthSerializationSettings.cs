#nullable disable warnings
using Cydetra.DynamicAuthenticationProviders.Saml.Serializers;
using Cydetra.DynamicAuthenticationProviders.Serializers;
using GalviZa.Manager.BusinessLogic.Features.DynamicAuthentication.Cydetra.JsonConverters;


namespace GalviZa.Manager.BusinessLogic.Features.DynamicAuthentication.Cydetra;

/// <summary>
/// This class is required as it add serialization rules for complex objects defined in
/// the dynamic authentication providers library.
/// </summary>
public static class CydetraDynamicAuthSerializationSettings
{
	/// <summary>
	/// Null properties are left out and back-references are skipped instead of throwing. The
	/// converters handle the library's option, endpoint and certificate types.
	/// </summary>
	private static readonly Newtonsoft.Json.JsonSerializerSettings
		NewtonsoftSettings =
			new()
			{
				NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore,
				ReferenceLoopHandling = Newtonsoft.Json.ReferenceLoopHandling.Ignore,
				Converters =
				{
					new OpenIdConnectOptionsConverter(),
					new OpenIdConnectOptionsExtendedConverter(),
					new JsonElementDictionaryConverter(),
					new X509Certificate2Converter(),
					new SamlEndpointConverter(),
					new Saml2pAuthenticationOptionsConverter()
				}
			};

	/// <summary>
	/// The same settings, for callers that serialize through JsonConvert themselves.
	/// </summary>
	public static Newtonsoft.Json.JsonSerializerSettings Settings => NewtonsoftSettings;

	public static string SerializeObject<TObject>(TObject obj)
	{
		// A null object gives an empty string, not the JSON literal null.
		if (obj == null) return string.Empty;

		return Newtonsoft.Json.JsonConvert.SerializeObject(obj, NewtonsoftSettings);
	}

	public static TObject DeserializeObject<TObject>(this string json)
	{
		// Only null short-circuits here; any other text goes to Newtonsoft.
		if (json == null) return default;

		return Newtonsoft.Json.JsonConvert.DeserializeObject<TObject>(json, NewtonsoftSettings);
	}
}
