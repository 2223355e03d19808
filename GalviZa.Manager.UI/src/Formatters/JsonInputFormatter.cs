using System.Text;
using Microsoft.AspNetCore.Mvc.Formatters;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace GalviZa.Manager.Formatters
{
    /// <summary>
    /// Reads any request body whose media type was registered at construction into T with
    /// Newtonsoft.Json, using camelCase names and UTC dates.
    /// </summary>
    public class JsonInputFormatter<T> : TextInputFormatter
    {
        private static readonly JsonSerializerSettings DefaultJsonSerializerSettings =
            new JsonSerializerSettings
            {
                ContractResolver = new CamelCasePropertyNamesContractResolver(),
                NullValueHandling = NullValueHandling.Include,
                DateTimeZoneHandling = DateTimeZoneHandling.Utc
            };

        /// <summary>
        /// Any of UTF-8, ASCII or UTF-16 request bodies are accepted; the encoding passed in is the
        /// one negotiated from these.
        /// </summary>
        private static readonly Encoding[] supportedEncodings = [Encoding.UTF8, Encoding.ASCII, Encoding.Unicode];

        public JsonInputFormatter(params string[] supportedMediaTypes)
        {
            foreach (var mediaType in supportedMediaTypes)
            {
                SupportedMediaTypes.Add(mediaType);
            }

            foreach (var encoding in supportedEncodings)
            {
                SupportedEncodings.Add(encoding);
            }
        }

        /// <summary>
        /// Defines types that can be handled by this formatter. 
        /// (To handle subclasses, we use a type assignability check)
        /// </summary>
        /// <param name="type">The type to perform the assignability check against.</param>
        /// <returns>Whether or not this formatter ia applicable.</returns>
        protected override bool CanReadType(Type type) => type.IsAssignableFrom(typeof(T));

        public override async Task<InputFormatterResult> ReadRequestBodyAsync(InputFormatterContext context, Encoding encoding)
        {
            using var reader = new StreamReader(context.HttpContext.Request.Body, encoding);

            var content = await reader.ReadToEndAsync();

            // A body holding only "null" deserializes to null and is still reported as success.
            var data = JsonConvert.DeserializeObject(content, typeof(T), DefaultJsonSerializerSettings);

            return await InputFormatterResult.SuccessAsync(data);
        }
    }
}
