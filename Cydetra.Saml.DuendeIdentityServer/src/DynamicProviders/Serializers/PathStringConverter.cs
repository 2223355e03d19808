/*
 * Reads and writes ASP.NET Core PathString values as JSON strings and treats empty and missing
 * paths alike.
 */
using Microsoft.AspNetCore.Http;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Cydetra.Saml.DuendeIdentityServer.DynamicProviders.Serializers;

/// <inheritdoc />
public sealed class PathStringConverter : JsonConverter<PathString>
{
    /// <inheritdoc />
    public override PathString Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        var pathString = reader.TokenType == JsonTokenType.String ? reader.GetString() : null;

        // An empty string, and any token that is not a string, such as null, reads back as the
        // default empty PathString.
        return (string.IsNullOrEmpty(pathString))
            ? default
            : new PathString(pathString);
    }

    /// <inheritdoc />
    public override void Write(Utf8JsonWriter writer, PathString value, JsonSerializerOptions options)
    {
        // HasValue is also false for an empty path, so an empty PathString is written as JSON
        // null.
        if (!value.HasValue)
        {
            writer.WriteNullValue();
            return;
        }

        writer.WriteStringValue(value.Value);
    }
}
