using System.Text.Json;
using Microsoft.AspNetCore.Http.Json;
using Microsoft.Extensions.Options;

namespace Cydetra.Saml.Hosting;

/// <summary>
/// JSON with the application's serializer options, so the converters the host adds there (SAML
/// endpoints, certificates, paths, options) apply.
/// </summary>
public class SamlJsonSerializer
{
    private readonly JsonSerializerOptions options;

    public SamlJsonSerializer(IOptions<JsonOptions> options)
    {
        this.options = options?.Value?.SerializerOptions ?? throw new ArgumentNullException(nameof(options));
    }

    public string Serialize<T>(T value) => JsonSerializer.Serialize(value, options);

    public T Deserialize<T>(string json) => string.IsNullOrWhiteSpace(json) ? default : JsonSerializer.Deserialize<T>(json, options);
}
