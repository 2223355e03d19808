/*
 * Converts values of a type to a string and back.
 */
namespace GalviZa.Manager.Api.Policy
{
    public interface ISerializer<T>
    {
        string Serialize(T value);

        T Deserialize(string stringValue);
    }
}
