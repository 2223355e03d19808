/*
 * JSON settings: indented camelCase output, null properties omitted, plus a converter for
 * read-only key-value pair collections.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using GalviZa.Manager.BusinessLogic.Converters;

namespace GalviZa.Manager.Models.SerializerOptions;

public static class DefaultJsonSerializerOptions
{
    /// <summary>
    /// Each read returns a fresh instance, so one caller's changes do not reach others.
    /// </summary>
    public static JsonSerializerOptions Options => new()
    {
        WriteIndented = true,
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
        Converters =
        {
            new ReadOnlyCollectionOfKeyValuePairConverter()
        }
    };
}
