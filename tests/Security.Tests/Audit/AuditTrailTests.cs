using System.Globalization;
using CYDETRA.Audit;
using CYDETRA.Audit.EF;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Xunit;

namespace Security.Tests.Audit;

public class AuditTrailTests
{
    [Fact]
    public async Task Recorded_events_are_read_back_filtered_and_paged_as_the_audit_controller_asks()
    {
        using var connection = new SqliteConnection("DataSource=:memory:");
        connection.Open();
        using var context = new AuditDatabaseContext(new DbContextOptionsBuilder<AuditDatabaseContext>().UseSqlite(connection).Options);
        context.Database.EnsureCreated();
        var from = DateTime.UtcNow.AddMinutes(-1).ToString("o");
        var texts = new Dictionary<string, string> { ["SuccessDeleteUser"] = "{0} deleted the user {1}" };

        // As the controllers call the record-audit-events service.
        var audit = new AuditEventsRecorder(context, "AdminUI", new ResourceActor("User", "42", "Alice"), key => texts.GetValueOrDefault(key));
        audit.RecordSuccess("ActionGetUser", "User", "*", "*", new FormattedString("SuccessGetUser", audit.GetResourceActor().DisplayName));
        audit.RecordSuccess("ActionDeleteUser", "User", "7", "bob", new FormattedString("SuccessDeleteUser", audit.GetResourceActor().DisplayName, "bob"));
        audit.RecordSuccess("ActionDeleteUser", "User", "8", "carol", new FormattedString("SuccessDeleteUser", audit.GetResourceActor().DisplayName, "carol"));
        audit.RecordUnauthorizedFailure("ActionDeleteUser", "User", "9", string.Empty);

        // As the audit controller: the range parsed from its ISO strings, the action and success
        // filters, sort "-when", page 2 of size 1.
        DateTime.TryParse(from, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var start);
        DateTime.TryParse(DateTime.UtcNow.AddMinutes(1).ToString("o"), CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var end);
        var result = await new AuditDatabaseQuery(context, start, end)
            .AndAction(Matches.Exactly, "ActionDeleteUser")
            .AndSucceeded(true)
            .OrderByWhen(descending: true)
            .ExecuteAsync(new AuditQueryPagination(2, 1));

        Assert.Equal((2, 2, 2L), (result.Page, result.TotalNumberOfPages, result.TotalNumberOfRows));
        var row = Assert.Single(result.Rows);
        Assert.Equal(("7", "bob", "User"), (row.Resource.Identifier, row.Resource.Name, row.Resource.Type));
        Assert.Equal(("42", "Alice", "AdminUI"), (row.Subject.Identifier, row.Subject.DisplayName, row.Source));
        Assert.Equal("Alice deleted the user bob", row.Description);
        Assert.True(row.Succeeded);
    }
}
