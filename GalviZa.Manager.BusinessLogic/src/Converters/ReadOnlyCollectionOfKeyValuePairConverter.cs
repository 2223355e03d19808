/*
 * Reads a JSON array of objects, each holding a "key" and then a "value" string property, into a
 * list of string pairs, and writes the same shape back. Read walks the tokens one at a time, skips
 * object braces, and pulls each pair's two strings through ReadNextPropertyValue.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace GalviZa.Manager.BusinessLogic.Converters;

public class ReadOnlyCollectionOfKeyValuePairConverter : JsonConverter<IReadOnlyCollection<KeyValuePair<string, string>>>
{
    // Designed to read ImmutableArray<T> from old serialization format
    public override IReadOnlyCollection<KeyValuePair<string, string>> Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        var collection = new List<KeyValuePair<string, string>>();

        // must be array
        if (reader.TokenType != JsonTokenType.StartArray)
            throw new JsonException();

        // Example: [{"Key":"a","Value":"b"}] gives StartObject (skipped), PropertyName Key, String
        // a, PropertyName Value, String b, EndObject (skipped), and then EndArray returns one pair
        // (a, b).
        while (reader.Read())
        {
            if (reader.TokenType == JsonTokenType.EndArray)
                return collection;

            if (reader.TokenType == JsonTokenType.StartObject || reader.TokenType == JsonTokenType.EndObject)
                continue;

            if (reader.TokenType != JsonTokenType.PropertyName)
                throw new JsonException();

            // Names are compared after lowering, so "Key" and "KEY" both match; the key must come
            // before the value, or a JsonException is thrown.
            if (reader.GetString().ToLower() != "key")
                throw new JsonException();

            var key = ReadNextPropertyValue(ref reader);

            reader.Read();
            if (reader.GetString().ToLower() != "value")
                throw new JsonException();

            var value = ReadNextPropertyValue(ref reader);

            collection.Add(new KeyValuePair<string, string>(key, value));
        }
        return collection;
    }

    /// <summary>
    /// Moves forward one token and returns it as a string; a value token that is not a string or
    /// null makes GetString throw.
    /// </summary>
    private string ReadNextPropertyValue(ref Utf8JsonReader reader)
    {
        reader.Read();
        return reader.GetString();
    }

    // Not required, never will be written to, however will be useful for testing !
    public override void Write(Utf8JsonWriter writer, IReadOnlyCollection<KeyValuePair<string, string>> value, JsonSerializerOptions options)
    {
        // Writes lowercase "key" and "value" names, which is the shape Read accepts.
        writer.WriteStartArray();
        foreach (var kvp in value)
        {
            writer.WriteStartObject();
            writer.WriteString("key", kvp.Key);
            writer.WriteString("value", kvp.Value);
            writer.WriteEndObject();
        }
        writer.WriteEndArray();
    }
}
