using System.Reflection;
using GalviZa.Manager.Authorization;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Services.AuditQueries;
using GalviZa.Manager.BusinessLogic.Services.Auditing;
using GalviZa.Manager.Models;
using GalviZa.Manager.Models.Audit;
using GalviZa.Manager.UI.Controllers.Internal;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Abstractions;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.DependencyInjection;
using Xunit;
using IAuthorizationHandler = GalviZa.Manager.Authorization.IAuthorizationHandler;

namespace Security.Tests.Program;

/// <summary>
/// The audit trail in the program built as its start builds it (ProgramHost): rows recorded by its
/// internal controllers, read back by its query service, and the audit query written as CSV by its
/// output formatters. Starter mode refuses audit queries, so the query runs behind that check, with
/// the authorization handlers as a licence leaves them.
/// </summary>
public class AuditTrailTests(AuditTrailTests.Host host) : IClassFixture<AuditTrailTests.Host>
{
    public sealed class Host : IAsyncLifetime
    {
        public ProgramHost Program { get; private set; } = null!;

        public async Task InitializeAsync() => Program = await ProgramHost.StartAsync();

        public async Task DisposeAsync() => await Program.DisposeAsync();
    }

    /// <summary>
    /// The program's handlers as a licence leaves them: the authentication and scope checks over the
    /// permission checks, without the starter-mode decorator that stands between them.
    /// </summary>
    internal static IAuthorizationHandler BehindStarterMode(IServiceProvider services)
    {
        const BindingFlags privateField = BindingFlags.Instance | BindingFlags.NonPublic;
        var starterMode = typeof(AuthorizedAndCorrectScopesAuthorizationHandler).GetField("component", privateField)!.GetValue(services.GetRequiredService<IAuthorizationHandler>());
        var permissions = typeof(StarterModeAuthorizationHandler<DuendeClient>).GetField("component", privateField)!.GetValue(starterMode)!;
        return ActivatorUtilities.CreateInstance<AuthorizedAndCorrectScopesAuthorizationHandler>(services, permissions);
    }

    /// <summary>An action's result as the program's MVC writes it: status, content type and body.</summary>
    internal static async Task<(int Status, string? ContentType, string Body)> Write(IActionResult result, IServiceProvider services)
    {
        var http = new DefaultHttpContext { RequestServices = services };
        http.Response.Body = new MemoryStream();
        await result.ExecuteResultAsync(new ActionContext(http, new RouteData(), new ActionDescriptor()));
        return (http.Response.StatusCode, http.Response.ContentType, System.Text.Encoding.UTF8.GetString(((MemoryStream)http.Response.Body).ToArray()));
    }

    /// <summary>Creates a user through the program's users controller; gives its subject.</summary>
    private static async Task<string> CreateUser(IServiceProvider services, string name)
    {
        var created = Assert.IsType<CreatedAtActionResult>(await services.GetRequiredService<IUsersInternalController>()
            .Create(new CreateUserDto { Username = name, Email = name + "@example.com", FirstName = "First " + name, Password = "Pa55word!" + name }));
        return (string)created.RouteValues!["subject"]!;
    }

    [Fact]
    public async Task A_row_recorded_by_the_program_keeps_its_description_key_and_arguments()
    {
        await using var scope = host.Program.Scope();
        var subject = await CreateUser(scope.ServiceProvider, "alice");

        var rows = (await scope.ServiceProvider.GetRequiredService<IQueryAuditedEventsService>()
            .ExecuteQuery(new AuditQuery(DateTime.UtcNow.AddMinutes(-5), DateTime.UtcNow.AddMinutes(1)) { Action = "ActionCreateUser", Resource = subject })).Rows;

        var description = Assert.Single(rows).Description;
        Assert.StartsWith("SuccessCreateUser | Test Admin | alice | ", description);
        Assert.Contains("First alice", description);
        Assert.DoesNotContain("Pa55word", description);
    }

    [Fact]
    public async Task The_audit_query_is_written_as_csv_with_the_recorded_rows_and_refused_in_starter_mode()
    {
        await using var scope = host.Program.Scope();
        var subject = await CreateUser(scope.ServiceProvider, "bob");
        var arguments = new AuditQueryArguments { From = DateTime.UtcNow.AddMinutes(-5).ToString("o"), To = DateTime.UtcNow.AddMinutes(1).ToString("o"), AuditAction = "ActionCreateUser", Resource = subject };
        Assert.IsType<UnauthorizedObjectResult>(await scope.ServiceProvider.GetRequiredService<IAuditInternalController>().QueryAuditedEventsAsCsv(arguments));

        var controller = ActivatorUtilities.CreateInstance<AuditInternalController>(scope.ServiceProvider, BehindStarterMode(scope.ServiceProvider));
        var (status, contentType, body) = await Write(await controller.QueryAuditedEventsAsCsv(arguments), scope.ServiceProvider);

        Assert.Equal((200, "text/csv; charset=utf-8"), (status, contentType));
        var lines = body.TrimEnd('\n').Split('\n');
        Assert.Equal("When,Source,Action,Succeeded,SubjectType,SubjectIdentifier,SubjectName,ResourceType,ResourceIdentifier,ResourceName,Description", lines[0]);
        var row = Assert.Single(lines.Skip(1));
        Assert.Contains(",AdminUI,ActionCreateUser,true,User,test-admin,Test Admin,User,", row);
        Assert.Contains($",{subject},bob,\"SuccessCreateUser | Test Admin | bob | ", row);

        // A query the controller refuses (no range) is a 400 whose message is written as it is.
        var (refused, _, message) = await Write(await controller.QueryAuditedEventsAsCsv(new AuditQueryArguments()), scope.ServiceProvider);
        Assert.Equal((400, "From missing"), (refused, message));
    }

    [Fact]
    public async Task A_users_trail_is_read_by_its_route_id_and_not_under_the_check_for_another_subject()
    {
        await using var scope = host.Program.Scope();
        var subject = await CreateUser(scope.ServiceProvider, "carol");
        var controller = ActivatorUtilities.CreateInstance<AuditInternalController>(scope.ServiceProvider, BehindStarterMode(scope.ServiceProvider));
        var arguments = new AuditQueryArguments { From = DateTime.UtcNow.AddMinutes(-5).ToString("o"), To = DateTime.UtcNow.AddMinutes(1).ToString("o"), AuditAction = "ActionCreateUser" };

        var rows = Assert.IsType<AuditQueryResults>(Assert.IsType<OkObjectResult>(await controller.QueryAuditedEventsForUser("test-admin", arguments)).Value).Results;
        Assert.Contains(rows, x => x.Resource.Identifier == subject);

        // The check ran for carol's trail; the query would read the administrator's
        arguments.Subject = subject;
        Assert.IsType<UnauthorizedResult>(await controller.QueryAuditedEventsForUser("test-admin", arguments));
    }
}
