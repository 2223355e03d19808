/*
 * Turns log objects into indented JSON, omitting null properties and writing enums as their names.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Cydetra.Saml.Logging;

internal static class LogSerializer
{
    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
        WriteIndented = true
    };

    static LogSerializer()
    {
        // The converter is registered in the static constructor, so it is in place before the
        // first Serialize call.
        JsonOptions.Converters.Add(new JsonStringEnumConverter());
    }

    public static string Serialize(object logObject) => JsonSerializer.Serialize(logObject, JsonOptions);
}
