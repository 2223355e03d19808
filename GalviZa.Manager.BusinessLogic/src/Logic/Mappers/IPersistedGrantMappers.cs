/*
 * Converts a Consent to a string and back, as a Serialize and Deserialize pair.
 */
using GalviZa.Manager.BusinessLogic.Entities.Services;

namespace GalviZa.Manager.BusinessLogic.Logic.Mappers
{
    public interface IPersistedGrantMappers
    {
        Consent Deserialize(string data);
        string Serialize(Consent consent);
    }
}
