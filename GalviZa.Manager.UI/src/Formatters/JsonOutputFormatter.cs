using System.Text;
using Microsoft.AspNetCore.Mvc.Formatters;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace GalviZa.Manager.Formatters
{
    /// <summary>
    /// Writes T with Newtonsoft.Json using the same camelCase and UTC settings as the matching
    /// input formatter, so responses read back the same way.
    /// </summary>
    public class JsonOutputFormatter<T> : TextOutputFormatter
    {
        private static readonly JsonSerializerSettings DefaultJsonSerializerSettings =
            new JsonSerializerSettings
            {
                ContractResolver = new CamelCasePropertyNamesContractResolver(),
                NullValueHandling = NullValueHandling.Include,
                DateTimeZoneHandling = DateTimeZoneHandling.Utc
            };

        private static readonly Encoding[] supportedEncodings = [Encoding.UTF8, Encoding.ASCII, Encoding.Unicode];

        public JsonOutputFormatter(params string[] supportedMediaTypes)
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

        public override async Task WriteResponseBodyAsync(OutputFormatterWriteContext context, Encoding selectedEncoding)
        {
            // Disposing the writer flushes it; without this the serialized text could stay in the
            // buffer and never reach the response.
            StreamWriter writer = new StreamWriter(context.HttpContext.Response.Body, selectedEncoding);

            await using (writer)
            {
                var serializedContent = JsonConvert.SerializeObject(context.Object, typeof(T), DefaultJsonSerializerSettings);

                await writer.WriteAsync(serializedContent);
            }
        }

        /// <summary>
        /// Defines types that can be handled by this formatter. 
        /// Use this method when there's only one type that is needed to be handled.
        /// </summary>
        /// <param name="type">The type to perform the equality check against.</param>
        /// <returns>Whether or not this formatter ia applicable.</returns>
        protected override bool CanWriteType(Type type) => type == typeof(T);
    }
}
