/*
 * MVC input formatter that reads a request body of the listed media types as text and deserializes
 * it to T. It uses camel-case, case-insensitive JSON with enums as strings and DateTime handled by
 * the UTC converter.
 */
using System;
using System.IO;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using GalviZa.Manager.BusinessLogic.Converters;
using Microsoft.AspNetCore.Mvc.Formatters;

namespace GalviZa.Manager.BusinessLogic.Formatters
{
    public class JsonInputFormatter<T> : TextInputFormatter
    {
        /// <summary>
        /// This is shared by every request; with case-insensitive names, both "clientId" and
        /// "ClientId" bind to the same property.
        /// </summary>
        private static readonly JsonSerializerOptions DefaultJsonSerializerSettings = new JsonSerializerOptions()
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
            PropertyNameCaseInsensitive = true,
            DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
            Converters =
            {
                new DateTimeConverterUsingUTC(),
                new JsonStringEnumConverter(JsonNamingPolicy.CamelCase, true),
            },
        };


        /// <summary>
        /// Each formatter accepts UTF-8, ASCII and UTF-16 bodies.
        /// </summary>
        private static readonly Encoding[] supportedEncodings = { Encoding.UTF8, Encoding.ASCII, Encoding.Unicode };

        public JsonInputFormatter(params string[] supportedMediaTypes)
        {
            foreach (var t in supportedMediaTypes)
            {
                SupportedMediaTypes.Add(t);
            }

            foreach (var s in supportedEncodings)
            {
                SupportedEncodings.Add(s);
            }
        }

        protected override bool CanReadType(Type type)
        {
            // This is true when T can be assigned to the requested type, so T itself, its base
            // types and its interfaces are all accepted.
            return type.IsAssignableFrom(typeof(T));
        }

        public override async Task<InputFormatterResult> ReadRequestBodyAsync(InputFormatterContext context, Encoding encoding)
        {
            using var reader = new StreamReader(context.HttpContext.Request.Body, encoding);
            // The whole body is buffered into a string first. Malformed JSON throws JsonException
            // out of this method, and a literal null body yields a successful result with a null
            // model.
            return await InputFormatterResult.SuccessAsync(JsonSerializer.Deserialize<T>(await reader.ReadToEndAsync(),DefaultJsonSerializerSettings));
        }
    }
}
