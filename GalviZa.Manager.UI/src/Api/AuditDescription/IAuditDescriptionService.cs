/*
 * Contract for building audit text for a created object or an old/new pair.
 */
namespace GalviZa.Manager.Api.AuditDescription
{
    public interface IAuditDescriptionService
    {
        string BuildCreateDescription<T>(T createObject);
        string BuildUpdateDifferencesDescription<T>(T oldObject, T newObject);
    }
}
