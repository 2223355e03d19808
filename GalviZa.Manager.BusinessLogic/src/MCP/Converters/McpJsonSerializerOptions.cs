/*
 * Supplies the JSON settings for MCP output: compact camelCase text, null properties left out, and
 * the client DTO converter registered. The getter builds a new options object on each access, so
 * callers never share one instance.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace GalviZa.Manager.BusinessLogic.MCP.Converters;

public static class McpJsonSerializerOptions
{
    public static JsonSerializerOptions Options
    {
        get
        {
            var result = new JsonSerializerOptions
            {
                WriteIndented = false, // Keep response compact for AI agents
                PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
                DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
                TypeInfoResolver = new DefaultJsonTypeInfoResolver(),
                Converters =
                {
                    new ClientMcpDtoConverter()
                }
            };

            return result;
        }
    }
}
