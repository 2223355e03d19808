/*
 * Converts a value of type T to a string and back again.
 */
namespace GalviZa.Manager.Api.Policy;

public interface ISerializer<T>
{
    string Serialize(T value);
    T Deserialize(string stringValue);
}
