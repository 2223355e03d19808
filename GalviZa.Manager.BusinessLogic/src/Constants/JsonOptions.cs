/*
 * Shared System.Text.Json settings, with case-insensitive property matching for reading and
 * camelCase names for writing. Each instance becomes read-only once a serializer first uses it.
 */
using System.Text.Json;

namespace GalviZa.Manager.BusinessLogic.Constants;

public static class JsonOptions
{
    public static readonly JsonSerializerOptions DeSerializerOptions = new()
    {
        PropertyNameCaseInsensitive = true
    };

    public static readonly JsonSerializerOptions SerializerOptions = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase
    };
}
