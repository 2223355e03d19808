namespace CYDETRA.Audit;

/// <summary>
/// A search over the events recorded between two instants. Each filter narrows the search further
/// and returns the query, so filters chain; none applied means every event in the range.
/// </summary>
public interface IAuditQuery
{
    IAuditQuery AndSource(Matches matches, string source);

    /// <summary>
    /// Filters on the identifier of the user or machine that did the action.
    /// </summary>
    IAuditQuery AndSubject(Matches matches, string subject);

    IAuditQuery AndSubjectType(Matches matches, string subjectType);

    IAuditQuery AndAction(Matches matches, string action);

    /// <summary>
    /// Filters on the identifier of the resource the action was done to.
    /// </summary>
    IAuditQuery AndResource(Matches matches, string resource);

    IAuditQuery AndResourceType(Matches matches, string resourceType);

    IAuditQuery AndSucceeded(bool succeeded);

    /// <summary>
    /// Newest first when <paramref name="descending"/>, else oldest first (the default).
    /// </summary>
    IAuditQuery OrderByWhen(bool descending);

    /// <summary>
    /// Runs the search and returns the page asked for; with no pagination, every match as one page.
    /// </summary>
    Task<IAuditQueryResult> ExecuteAsync(AuditQueryPagination pagination = null);
}
