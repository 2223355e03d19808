using System.Linq.Expressions;
using CYDETRA.Audit;
using Microsoft.EntityFrameworkCore;

namespace CYDETRA.Audit.EF;

/// <summary>
/// An <see cref="IAuditQuery"/> over the rows of an <see cref="AuditDatabaseContext"/>. The filters
/// become the WHERE clause of one count and one page query; the range's ends are included.
/// </summary>
public class AuditDatabaseQuery : IAuditQuery
{
    /// <summary>
    /// Each filter adds one more Where to this query, so the filters combine with AND, and calling
    /// the same filter twice with two different values matches nothing.
    /// </summary>
    private IQueryable<AuditEntry> entries;
    /// <summary>
    /// False until OrderByWhen is called, so results come oldest first by default.
    /// </summary>
    private bool descending;

    /// <summary>
    /// Both ends of the range are included, so a from later than to matches no event.
    /// </summary>
    public AuditDatabaseQuery(AuditDatabaseContext context, DateTime from, DateTime to)
    {
        ArgumentNullException.ThrowIfNull(context);
        var start = AsUtc(from);
        var end = AsUtc(to);
        // The ends are converted once and captured, so the range is the same for the count and for
        // the page. The context does not track the rows it returns.
        entries = context.AuditEntries.AsNoTracking().Where(x => x.When >= start && x.When <= end);
    }

    public IAuditQuery AndSource(Matches matches, string source) => And(matches, x => x.Source == source);

    public IAuditQuery AndSubject(Matches matches, string subject) => And(matches, x => x.SubjectIdentifier == subject);

    public IAuditQuery AndSubjectType(Matches matches, string subjectType) => And(matches, x => x.SubjectType == subjectType);

    public IAuditQuery AndAction(Matches matches, string action) => And(matches, x => x.Action == action);

    public IAuditQuery AndResource(Matches matches, string resource) => And(matches, x => x.ResourceIdentifier == resource);

    public IAuditQuery AndResourceType(Matches matches, string resourceType) => And(matches, x => x.ResourceType == resourceType);

    public IAuditQuery AndSucceeded(bool succeeded)
    {
        entries = entries.Where(x => x.Succeeded == succeeded);
        return this;
    }

    public IAuditQuery OrderByWhen(bool descending)
    {
        this.descending = descending;
        return this;
    }

    public async Task<IAuditQueryResult> ExecuteAsync(AuditQueryPagination pagination = null)
    {
        // The count takes the filters but no Skip or Take, so it covers every page.
        var total = await entries.LongCountAsync();
        // The id keeps events recorded in the same instant in the order they were written.
        var ordered = descending
            ? entries.OrderByDescending(x => x.When).ThenByDescending(x => x.Id)
            : entries.OrderBy(x => x.When).ThenBy(x => x.Id);
        if (pagination == null)
        {
            // Every match comes back as page 1 of 1, even when there are no matches.
            return new AuditQueryResult(1, 1, total, await ordered.ToListAsync());
        }

        // Page 3 with a size of 10 skips 20 rows. A page past the last one gives no rows rather
        // than an error.
        var rows = await ordered.Skip((pagination.Page - 1) * pagination.PageSize).Take(pagination.PageSize).ToListAsync();
        // The sum is done in long before the ceiling division: 25 rows with a size of 10 give 3
        // pages, and 0 rows still give 1 page.
        var pages = (int)Math.Max(1, (total + pagination.PageSize - 1) / pagination.PageSize);
        return new AuditQueryResult(pagination.Page, pages, total, rows);
    }

    /// <summary>
    /// Only Matches.Exactly is handled. Any other value throws before the assignment, so the query
    /// keeps its earlier filters.
    /// </summary>
    private IAuditQuery And(Matches matches, Expression<Func<AuditEntry, bool>> exactly)
    {
        entries = matches switch
        {
            Matches.Exactly => entries.Where(exactly),
            _ => throw new ArgumentOutOfRangeException(nameof(matches))
        };
        return this;
    }

    // A time with no zone is taken as UTC, as the rows are written in UTC.
    private static DateTime AsUtc(DateTime time)
        => time.Kind == DateTimeKind.Unspecified ? DateTime.SpecifyKind(time, DateTimeKind.Utc) : time.ToUniversalTime();

    /// <summary>
    /// Holds the values exactly as they are passed in.
    /// </summary>
    private class AuditQueryResult(int page, int totalNumberOfPages, long totalNumberOfRows, IEnumerable<IAuditRecord> rows) : IAuditQueryResult
    {
        public int Page { get; } = page;

        public int TotalNumberOfPages { get; } = totalNumberOfPages;

        public long TotalNumberOfRows { get; } = totalNumberOfRows;

        public IEnumerable<IAuditRecord> Rows { get; } = rows;
    }
}
