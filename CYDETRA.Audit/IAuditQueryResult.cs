namespace CYDETRA.Audit;

/// <summary>
/// One page of the events that matched a query, with the totals over all pages.
/// </summary>
public interface IAuditQueryResult
{
    int Page { get; }

    int TotalNumberOfPages { get; }

    long TotalNumberOfRows { get; }

    IEnumerable<IAuditRecord> Rows { get; }
}
