/*
 * Builds audit text for a created object, or for the differences between an old and a new object.
 */
namespace GalviZa.Manager.Auditing;

public interface IAuditDescriptionService
{
    string BuildCreateDescription<T>(T createObject);
    string BuildUpdateDifferencesDescription<T>(T oldObject, T newObject);
}
