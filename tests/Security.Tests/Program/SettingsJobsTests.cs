using Duende.IdentityServer.EntityFramework.DbContexts;
using Duende.IdentityServer.EntityFramework.Options;
using GalviZa.Manager.BusinessLogic.Configuration;
using GalviZa.Manager.BusinessLogic.Dtos.Reports;
using GalviZa.Manager.BusinessLogic.Dtos.Webhook;
using GalviZa.Manager.BusinessLogic.Entities.Configuration.Webhooks;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Interfaces.Services;
using GalviZa.Manager.BusinessLogic.Models.Clients;
using GalviZa.Manager.BusinessLogic.Shared.Models;
using GalviZa.Manager.Models;
using GalviZa.Manager.UI.Models.Compliance;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Xunit;
using KeyEntity = Duende.IdentityServer.EntityFramework.Entities.Key;
using SessionEntity = Duende.IdentityServer.EntityFramework.Entities.ServerSideSession;

namespace Security.Tests.Program;

/// <summary>
/// The console's settings jobs through the program's own controllers, made from a request scope of
/// one started program (ProgramHost) as MVC makes them: compliance, user reports, webhooks, signing
/// keys, server-side sessions and the UI configuration.
/// </summary>
public class SettingsJobsTests(SettingsJobsTests.Host fixture) : IClassFixture<SettingsJobsTests.Host>
{
    /// <summary>
    /// One program is started for the whole class and shared by every test in it. Data one test
    /// adds stays visible to the others, so assertions must hold whatever the other tests have
    /// stored.
    /// </summary>
    public sealed class Host : IAsyncLifetime
    {
        public ProgramHost Program { get; private set; } = null!;
        public async Task InitializeAsync() => Program = await ProgramHost.StartAsync();
        public async Task DisposeAsync() => await Program.DisposeAsync();
    }

    /// <summary>
    /// ActivatorUtilities fills the constructor from the request scope, so the controller shares
    /// scoped services with the rest of the test.
    /// </summary>
    private static T Controller<T>(AsyncServiceScope scope) => ActivatorUtilities.CreateInstance<T>(scope.ServiceProvider);

    // The operational store on the options the program registers (the stand-in context's constructor takes plain DbContextOptions, which DI can't pick)
    private static PersistedGrantDbContext Operational(AsyncServiceScope scope) => new(
        scope.ServiceProvider.GetRequiredService<DbContextOptions<PersistedGrantDbContext>>(), scope.ServiceProvider.GetRequiredService<OperationalStoreOptions>());

    /// <summary>
    /// This fails unless the action returned a 200 with a body. The cast throws if the body is of
    /// another type.
    /// </summary>
    private static T Body<T>(IActionResult result) => (T)Assert.IsType<OkObjectResult>(result).Value!;

    [Fact]
    public async Task Validate_all_reports_a_created_client_against_the_default_OAuth_2_1_rule_set()
    {
        await using var scope = fixture.Program.Scope();
        // The client is made through the wizard, so the compliance report sees it like any
        // console-made client.
        var created = await scope.ServiceProvider.GetRequiredService<IClientServiceFactory>().Create(GenericClientType.Native).WizardCreate(
            new NewGenericWizardClient { ClientType = GenericClientType.Native, ClientId = "native1", ClientName = "Native One", RedirectUris = ["http://127.0.0.1/native1"] });
        Assert.True(created.Succeeded);

        var ruleSets = Body<List<RuleSetSummaryDto>>(await Controller<GalviZa.Manager.UI.Controllers.ComplianceRuleSetDocumentationController>(scope).GetSummaries());
        Assert.Contains(ruleSets, x => x.RuleSetId == "fapi-2.0");
        var report = Body<ClientComplianceReportDto>(await Controller<GalviZa.Manager.UI.Controllers.ClientComplianceValidationController>(scope).ValidateAll());
        // A client falls into exactly one of the four groups. Single fails if it is missing from
        // all of them or listed twice.
        var client = report.NonCompliantClients.Concat(report.RecommendationClients).Concat(report.CompliantClients).Concat(report.NotEvaluatedClients)
            .Single(x => x.ClientId == "native1");
        // No rule set was given to the client, so the effective one must be the default.
        Assert.Equal(("oauth-2.1", "OAuth 2.1 (draft)"), (client.EffectiveRuleSetRef.RuleSetId, client.EffectiveRuleSetRef.DisplayName));
        Assert.NotEmpty(client.SettingResults);
    }

    [Fact]
    public async Task The_user_reports_list_unconfirmed_and_locked_out_users()
    {
        await using var scope = fixture.Program.Scope();
        var users = scope.ServiceProvider.GetRequiredService<IUserService>();
        await users.Create(new User("unconfirmed") { Email = "unconfirmed@example.com" }, "Passw0rd!", callRegistrationWebhook: false);
        var locked = await users.Create(new User("locked") { Email = "locked@example.com" }, "Passw0rd!", callRegistrationWebhook: false);
        (locked.LockoutEnabled, locked.LockoutEnd) = (true, DateTimeOffset.UtcNow.AddDays(1));
        locked.Claims.Clear(); // the claims a new user gets have no claim type here
        await users.Update(locked);
        var reports = Controller<GalviZa.Manager.UI.Controllers.ReportsController>(scope);

        var unconfirmed = Body<ReportDto>(await reports.GenerateReport("unconfirmedemail")).Users.Results.Select(x => x.Username);
        Assert.Contains("unconfirmed", unconfirmed);
        var lockedOut = Body<ReportDto>(await reports.GenerateReport("alllockedout")).Users.Results.Select(x => x.Username);
        // Equal rather than Contains: no other test in this class may leave a locked-out user
        // behind.
        Assert.Equal(["locked"], lockedOut);
    }

    [Fact]
    public async Task Saving_webhooks_all_disabled_then_enabling_one_keeps_the_webhook_client_in_step()
    {
        await using var scope = fixture.Program.Scope();
        var webhooks = Controller<GalviZa.Manager.Controllers.WebhookConfigurationController>(scope);
        var clients = scope.ServiceProvider.GetRequiredService<IClientServiceFactory>().Create();
        // Every WebhookNames value gets an entry. Only MfaReset has a URL and scope; the others
        // stay empty and disabled.
        WebhookConfigurationDto Configuration(bool mfaReset) => new()
        {
            Webhooks = Enum.GetValues<WebhookNames>().ToDictionary(name => name, name => name == WebhookNames.MfaReset
                ? new WebhookDto { Url = "http://127.0.0.1:9/mfa", ScopeName = "webhook_mfa", Enabled = mfaReset }
                : new WebhookDto { Url = "", ScopeName = "", Enabled = false })
        };

        // Saving with MfaReset enabled creates the admin_ui_webhooks client.
        Assert.IsType<OkResult>(await webhooks.UpdateWebhookConfiguration(Configuration(true)));
        // from enabled to none: the client goes; saving none again finds no client to update
        Assert.IsType<OkResult>(await webhooks.UpdateWebhookConfiguration(Configuration(false)));
        Assert.Null(await clients.GetByClientId("admin_ui_webhooks"));
        // Saving with none enabled must still answer 200, even though there is no client left to
        // update.
        Assert.IsType<OkResult>(await webhooks.UpdateWebhookConfiguration(Configuration(false)));
        Assert.IsType<OkResult>(await webhooks.UpdateWebhookConfiguration(Configuration(true)));

        // Enabling again brings the client back with the webhook's scope.
        Assert.Contains("webhook_mfa", (await clients.GetByClientId("admin_ui_webhooks")).AllowedScopes);
    }

    [Fact]
    public async Task A_signing_key_is_listed_and_deleted()
    {
        await using var scope = fixture.Program.Scope();
        // This context is built on the program's registered options, so its rows land in the
        // database the controllers read.
        await using var operational = Operational(scope);
        operational.Keys.Add(new KeyEntity { Id = "key1", Version = 1, Created = DateTime.UtcNow, Algorithm = "RS256", DataProtected = true, Data = "{}" });
        await operational.SaveChangesAsync();
        var keys = Controller<GalviZa.Manager.Controllers.SigningKeyController>(scope);

        Assert.Equal("RS256", Assert.Single(Body<List<SerializedKeyDto>>(await keys.Get()), x => x.Id == "key1").Algorithm);
        Assert.IsType<NoContentResult>(await keys.Delete("key1"));
        Assert.DoesNotContain(Body<List<SerializedKeyDto>>(await keys.Get()), x => x.Id == "key1");
    }

    [Fact]
    public async Task A_server_side_session_is_found_by_query_and_deleted()
    {
        await using var scope = fixture.Program.Scope();
        await using var operational = Operational(scope);
        // Two sessions are written so that the query "alice" has to filter out bob's row.
        foreach (var name in new[] { "alice", "bob" })
        {
            operational.ServerSideSessions.Add(new SessionEntity { Scheme = "idsrv", SubjectId = "sub-" + name, SessionId = "session-" + name, DisplayName = name,
                Created = DateTime.UtcNow.AddHours(-1), Renewed = DateTime.UtcNow, Expires = DateTime.UtcNow.AddDays(1) });
        }
        await operational.SaveChangesAsync();
        var sessions = Controller<GalviZa.Manager.Controllers.ServerSideSessionController>(scope);
        // The window runs from one day back to two days ahead, in round-trip "O" format. It covers
        // both rows, which were created an hour ago and expire in a day.
        Task<IActionResult> Find(string query) => sessions.Get(query, DateTime.UtcNow.AddDays(-1).ToString("O"), DateTime.UtcNow.AddDays(2).ToString("O"), null!);

        Assert.Equal("session-alice", Assert.Single(Body<PagedResult<ServerSideSessionDto>>(await Find("alice")).Results).SessionId);
        Assert.IsType<NoContentResult>(await sessions.Delete("session-alice"));
        Assert.Empty(Body<PagedResult<ServerSideSessionDto>>(await Find("alice")).Results);
        // An unparseable date must give a 400, not an exception.
        Assert.IsType<BadRequestObjectResult>(await sessions.Get("bob", "not a date", "", null!));
    }

    [Fact]
    public async Task The_UI_configuration_reports_the_configured_features()
    {
        await using var scope = fixture.Program.Scope();

        var options = Body<UIOptions>(await Controller<GalviZa.Manager.UI.Controllers.UIConfigurationController>(scope).Get());

        // These values follow the feature flags this program is configured with.
        Assert.Equal((DynamicAuthFlag.Duende, true), (options.FeatureFlagOptions.DynamicAuthenticationFlag, options.FeatureFlagOptions.EnableRoleClaims));
        Assert.True(options.EnableAuditing && options.WebhookPersistence && options.PolicyPersistence && options.SamlPersistenceAvailable);
    }
}
