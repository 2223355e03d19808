using CYDETRA.Audit;

namespace GalviZa.Manager.BusinessLogic.Services.Auditing
{
    /// <summary>
    /// RecordFailure is overloaded by how much is known: resource type only, type with id and name,
    /// or those plus a description. Unauthorized failures have their own method, so they stay
    /// distinct from ordinary failures.
    /// </summary>
    public interface IRecordAuditEventsService
    {
        /// <summary>
        ///     Log a successful action with no resource id.
        /// </summary>
        void RecordSuccess(string action, string resourceType, string resourceIdentifier, string resourceName, FormattedString description);

        /// <summary>
        ///     Log an action failure with unknown resource id.
        /// </summary>
        void RecordFailure(string action, string resourceType);

        /// <summary>
        ///     Log an action failed on a known resource id.
        /// </summary>
        void RecordFailure(string action, string resourceType, string resourceIdentifier, string resourceName);

        /// <summary>
        ///     Record an unauthorized failure.
        /// </summary>
        void RecordUnauthorizedFailure(string action, string resourceType, string resourceIdentifier, string resourceName);

        /// <summary>
        ///     Log an action failed on a known resource id with a description of the failure to attempt the operation.
        /// </summary>
        void RecordFailure(string action, string resourceType, string resourceIdentifier, string resourceName, FormattedString description);

        /// <summary>
        ///     Create a resource actor from the options possible.
        /// </summary>
        ResourceActor GetResourceActor();
    }
}
