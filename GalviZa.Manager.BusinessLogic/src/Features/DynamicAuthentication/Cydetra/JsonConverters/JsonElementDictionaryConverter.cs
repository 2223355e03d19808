/*
 * Lets Newtonsoft.Json read and write Dictionary<string, JsonElement>, a System.Text.Json type it
 * cannot handle by itself. Each value crosses between the two libraries as raw JSON text.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Text.Json;
using JsonSerializer = Newtonsoft.Json.JsonSerializer;

namespace GalviZa.Manager.BusinessLogic.Features.DynamicAuthentication.Cydetra.JsonConverters
{
    public class JsonElementDictionaryConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return typeof(Dictionary<string, JsonElement>).IsAssignableFrom(objectType);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // Each element's raw text is written verbatim as the property value, so its original
            // formatting and number text are kept.
            var dict = (Dictionary<string, JsonElement>)value;
            writer.WriteStartObject();
            
            foreach (var kvp in dict)
            {
                writer.WritePropertyName(kvp.Key);
                var rawJson = kvp.Value.GetRawText();
                writer.WriteRawValue(rawJson);
            }
            
            writer.WriteEndObject();
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var result = new Dictionary<string, JsonElement>();
            
            // Loads the whole object, so the reader must be positioned on a JSON object.
            var jObject = JObject.Load(reader);
            foreach (var property in jObject.Properties())
            {
                // Each value is re-serialized without indentation and parsed into a JsonDocument,
                // and its root element becomes the dictionary value.
                var jsonDoc = System.Text.Json.JsonDocument.Parse(property.Value.ToString(Newtonsoft.Json.Formatting.None));
                result[property.Name] = jsonDoc.RootElement;
            }
            
            return result;
        }
    }
}
