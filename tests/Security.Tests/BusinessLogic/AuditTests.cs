using System.Globalization;
using System.Security.Claims;
using CYDETRA.Audit;
using CYDETRA.Audit.EF;
using GalviZa.Manager.BusinessLogic.Interfaces.Services;
using GalviZa.Manager.BusinessLogic.Services.AuditQueries;
using GalviZa.Manager.BusinessLogic.Services.Auditing;
using Microsoft.AspNetCore.Http;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Xunit;

namespace Security.Tests.BusinessLogic;

public class AuditTests
{
    /// <summary>
    /// EnsureCreated builds the audit schema on the given connection, which must already be open
    /// for an in-memory database to keep it.
    /// </summary>
    private static AuditDatabaseContext Context(SqliteConnection connection)
    {
        var context = new AuditDatabaseContext(new DbContextOptionsBuilder<AuditDatabaseContext>().UseSqlite(connection).Options);
        context.Database.EnsureCreated();
        return context;
    }

    [Fact]
    public async Task Events_recorded_as_the_signed_in_user_are_found_by_the_audit_query_the_controller_builds()
    {
        // An in-memory SQLite database lives only while its connection is open, so the connection
        // is opened before the context first uses it and kept open for the whole test.
        using var connection = new SqliteConnection("DataSource=:memory:");
        connection.Open();
        using var context = Context(connection);
        var user = new ClaimsPrincipal(new ClaimsIdentity([new Claim("sub", "42"), new Claim("name", "Alice")], "test"));
        IRecordAuditEventsService audit = new RecordAuditEventsService(context, new HttpContextAccessor { HttpContext = new DefaultHttpContext { User = user } }, null);

        // A read action with "*" as identifier and name; the last assertion expects it not to be
        // stored.
        audit.RecordSuccess("ActionGetUser", "User", "*", "*", new FormattedString("SuccessGetUser", "Alice"));
        audit.RecordSuccess("ActionDeleteUser", "User", "7", "bob", new FormattedString("{0} deleted the user {1}", audit.GetResourceActor().DisplayName, "bob"));
        audit.RecordSuccess("ActionDeleteUser", "User", "8", "carol", new FormattedString("{0} deleted the user {1}", audit.GetResourceActor().DisplayName, "carol"));
        audit.RecordUnauthorizedFailure("ActionDeleteUser", "User", "9", string.Empty);

        // As the audit controller: the range parsed from its ISO strings, action and success
        // filters, sort "-when", page 2 of size 1.
        DateTime.TryParse(DateTime.UtcNow.AddMinutes(-1).ToString("o"), CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var from);
        DateTime.TryParse(DateTime.UtcNow.AddMinutes(1).ToString("o"), CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var to);
        // Only 7 and 8 match, since 9 fails and the "*" read is not stored. Two rows of page size
        // 1 give two pages, and with the newest first, page 2 holds the older row, 7 (bob).
        var query = new AuditQuery(from, to) { Action = "ActionDeleteUser", Success = true, PageNumber = 2, PageSize = 1, OrderDescending = true };
        var result = await new QueryAuditedEventsService(context).ExecuteQuery(query);

        Assert.Equal((2, 2, 2L), (result.Page, result.TotalNumberOfPages, result.TotalNumberOfRows));
        var row = Assert.Single(result.Rows);
        Assert.Equal(("7", "bob", "User"), (row.Resource.Identifier, row.Resource.Name, row.Resource.Type));
        Assert.Equal(("42", "Alice", "AdminUI"), (row.Subject.Identifier, row.Subject.DisplayName, row.Source));
        Assert.Equal("Alice deleted the user bob", row.Description);
        // Reads are not recorded unless AuditReadActions is set.
        Assert.Equal(0, (await new QueryAuditedEventsService(context).ExecuteQuery(new AuditQuery(from, to) { Action = "ActionGetUser" })).TotalNumberOfRows);
    }

    [Fact]
    public async Task A_range_that_ends_before_it_starts_is_refused()
    {
        using var connection = new SqliteConnection("DataSource=:memory:");
        connection.Open();
        using var context = Context(connection);

        await Assert.ThrowsAsync<AuditQueryValidationException>(() =>
            new QueryAuditedEventsService(context).ExecuteQuery(new AuditQuery(DateTime.UtcNow, DateTime.UtcNow.AddDays(-1))));
    }
}
