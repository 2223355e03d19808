/*
 * Audit description service that builds nothing: both methods return null for any input.
 */
using GalviZa.Manager.Auditing;

namespace GalviZa.Manager.BusinessLogic.Stubs.Audit;

public class StubAuditDescriptionService : IAuditDescriptionService
{
    public string BuildCreateDescription<T>(T createObject)
    {
        return null;
    }

    public string BuildUpdateDifferencesDescription<T>(T oldObject, T newObject)
    {
        return null;
    }

}
