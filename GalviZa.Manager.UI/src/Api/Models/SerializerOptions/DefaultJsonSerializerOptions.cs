/*
 * Builds JSON serializer settings: indented output, camel-case property names, null values left
 * out, and a converter for read-only collections of key-value pairs.
 */
using System.Text.Json;
using GalviZa.Manager.BusinessLogic.Converters;

namespace GalviZa.Manager.Api.Models.SerializerOptions
{
    public static class DefaultJsonSerializerOptions
    {
        public static JsonSerializerOptions Options
        {
            // Every read builds a fresh instance, so changes one caller makes to it don't reach
            // other callers.
            get
            {
                var options = new JsonSerializerOptions
                {
                    WriteIndented = true,
                    PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
                    IgnoreNullValues = true

                };
                options.Converters.Add(new ReadOnlyCollectionOfKeyValuePairConverter());
                return options;
            }
        }
    }
}
