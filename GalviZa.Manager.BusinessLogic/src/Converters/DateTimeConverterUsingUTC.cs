/*
 * Converts DateTime values to and from JSON strings in UTC: Read parses the string with
 * DateTime.Parse and converts it to UTC, and Write converts to UTC and emits the round-trip "o"
 * format.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace GalviZa.Manager.BusinessLogic.Converters;

public class DateTimeConverterUsingUTC : JsonConverter<DateTime>
{
    public override DateTime Read(
        ref Utf8JsonReader reader,
        Type typeToConvert,
        JsonSerializerOptions options) =>
        DateTime.Parse(reader.GetString()).ToUniversalTime();

    public override void Write(
        Utf8JsonWriter writer,
        DateTime value,
        JsonSerializerOptions options) =>
        writer.WriteStringValue(value
            .ToUniversalTime()
            .ToString("o"));
}
