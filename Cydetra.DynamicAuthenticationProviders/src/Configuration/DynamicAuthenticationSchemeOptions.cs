using Newtonsoft.Json;
using Cydetra.DynamicAuthenticationProviders.Saml.Serializers;
using Cydetra.DynamicAuthenticationProviders.Serializers;

namespace Cydetra.DynamicAuthenticationProviders.Configuration;

public class DynamicAuthenticationSchemeOptions
{
	/// <summary>
	/// Used both to store a scheme's options and to read them back.
	/// </summary>
	public JsonSerializerSettings SerializerSettings { get; set; } = new JsonSerializerSettings
	{
		NullValueHandling = NullValueHandling.Ignore,
		ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
		Converters =
		{
			new OpenIdConnectOptionsConverter(),
			new X509Certificate2Converter(),
			new SamlEndpointConverter(),
			new Saml2pAuthenticationOptionsConverter()
		}
	};
}
