/*
 * Serializes OpenIdConnectOptionsExtended through a lighter OpenIdConnectOptionsLiteExtended copy.
 * Reading rebuilds full options from that copy with ToOptions.
 */
using Newtonsoft.Json;

namespace GalviZa.Manager.BusinessLogic.Features.DynamicAuthentication.Cydetra.JsonConverters
{
	public class OpenIdConnectOptionsExtendedConverter : JsonConverter
	{
		public override bool CanConvert(Type objectType)
		{
			// Exact type match, so derived types are not handled by this converter.
			return (typeof(OpenIdConnectOptionsExtended) == objectType);
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			var optionsLite = new OpenIdConnectOptionsLiteExtended(value as OpenIdConnectOptionsExtended);
			serializer.Serialize(writer, optionsLite);
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			var optionsLite = serializer.Deserialize<OpenIdConnectOptionsLiteExtended>(reader);
			return optionsLite.ToOptions();
		}
	}
}
