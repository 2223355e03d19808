using Newtonsoft.Json;

namespace GalviZa.Manager.Api.Policy;

/// <summary>
/// Stores settings as JSON, as the bootstrap writes the first access policy.
/// </summary>
public class JsonSerializer<T> : ISerializer<T>
{
    public string Serialize(T value) => JsonConvert.SerializeObject(value);

    public T Deserialize(string stringValue) => JsonConvert.DeserializeObject<T>(stringValue);
}
