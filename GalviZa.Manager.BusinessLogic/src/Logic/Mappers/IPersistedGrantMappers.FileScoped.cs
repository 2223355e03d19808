/*
 * Converts a Consent to and from its stored string form.
 */
using GalviZa.Manager.BusinessLogic.Entities.Services;

namespace GalviZa.Manager.BusinessLogic.Logic.Mappers;

public interface IPersistedGrantMappers
{
    Consent Deserialize(string data);
    string Serialize(Consent consent);
}
