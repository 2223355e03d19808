/*
 * Audit recorder that discards every event: each Record method returns without doing anything, and
 * the actor it reports is a placeholder.
 */
using CYDETRA.Audit;
using GalviZa.Manager.BusinessLogic.Services.Auditing;

namespace GalviZa.Manager.BusinessLogic.Stubs.Audit;

public class StubRecordAuditEventsService : IRecordAuditEventsService
{
    public void RecordSuccess(string action, string resourceType, string resourceIdentifier, string resourceName, FormattedString description)
    {
    }

    public void RecordFailure(string action, string resourceType)
    {
    }

    public void RecordFailure(string action, string resourceType, string resourceIdentifier, string resourceName)
    {
    }

    public void RecordUnauthorizedFailure(string action, string resourceType, string resourceIdentifier, string resourceName)
    {
    }

    public void RecordFailure(string action, string resourceType, string resourceIdentifier, string resourceName, FormattedString description)
    {
    }

    /// <summary>
    /// Builds a new actor from three empty strings on each call, so callers always get an object
    /// rather than null.
    /// </summary>
    public ResourceActor GetResourceActor()
    {
        return new ResourceActor("", "", "");
    }
}
