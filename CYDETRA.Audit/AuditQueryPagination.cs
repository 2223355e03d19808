namespace CYDETRA.Audit;

/// <summary>
/// Which page of the matching events a query returns; pages are counted from 1.
/// </summary>
public class AuditQueryPagination
{
    public AuditQueryPagination(int page, int pageSize)
    {
        if (page < 1) throw new ArgumentOutOfRangeException(nameof(page), "Pages are counted from 1");
        if (pageSize < 1) throw new ArgumentOutOfRangeException(nameof(pageSize), "A page holds at least one event");
        Page = page;
        PageSize = pageSize;
    }

    public int Page { get; }

    public int PageSize { get; }
}
