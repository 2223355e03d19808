// Stand-in for the identity server's persisted grant serializer (Duende IdentityServer, and IdentityServer4 4.x where built with IS4).
using System.Text.Json;

#if IS4
namespace IdentityServer4.Stores.Serialization
#else
namespace Duende.IdentityServer.Stores.Serialization
#endif
{
    public interface IPersistentGrantSerializer
    {
        string Serialize<T>(T value);

        T Deserialize<T>(string json);
    }

    /// <summary>Writes a grant's data as JSON, and reads it back.</summary>
    public class PersistentGrantSerializer : IPersistentGrantSerializer
    {
        private static readonly JsonSerializerOptions Options = new JsonSerializerOptions
        {
            DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull
        };

        public string Serialize<T>(T value) => JsonSerializer.Serialize(value, Options);

        public T Deserialize<T>(string json) => JsonSerializer.Deserialize<T>(json, Options);
    }
}
