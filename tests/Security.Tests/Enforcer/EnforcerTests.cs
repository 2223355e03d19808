using System.Net;
using System.Security.Claims;
using Cydetra.Enforcer.AspNetCore;
using Cydetra.Enforcer.AspNetCore.PIP;
using Cydetra.Enforcer.Definitions;
using Cydetra.Enforcer.PDP;
using Cydetra.Enforcer.PEP;
using Cydetra.Enforcer.PEP.OutcomeActionHandlers;
using Cydetra.Enforcer.PIP;
using Cydetra.Enforcer.PolicyModels;
using GalviZa.Manager.Authorization;
using GalviZa.Manager.Authorization.Models;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Security.Tests.Enforcer;

public class EnforcerTests
{
    private static readonly string PolicyFile = Path.Combine(AppContext.BaseDirectory, "Enforcer", "enforcer-policy.json");

    private static ClaimsPrincipal UserWithRole(string role) => new(new ClaimsIdentity(new[] { new Claim("role", role) }, "test"));

    [Theory]
    [InlineData("AdminUI Administrator", PolicyOutcome.Permit)]
    [InlineData("AdminUI Reader", PolicyOutcome.Deny)]
    public async Task The_pep_decides_a_console_request_from_the_policy_and_the_users_role(string role, PolicyOutcome expected)
    {
        var services = new ServiceCollection();
        services.AddPolicyEnforcementPoint().AddPolicyFile(PolicyFile).AddClaimsAttributeValueProvider(null);
        using var provider = services.BuildServiceProvider();
        provider.GetRequiredService<IHttpContextAccessor>().HttpContext = new DefaultHttpContext { User = UserWithRole(role) };
        using var scope = provider.CreateScope();
        var pep = scope.ServiceProvider.GetRequiredService<IPolicyEnforcementPoint>();

        // as EnforcerAuthorizationHandler.CanDelete asks
        IAttributeValueProvider subjectAttributes = new AdminUiAuthorizationContext("client", "delete") { ResourceSubject = "client-1" };
        var outcome = await pep.Evaluate(subjectAttributes);

        Assert.Equal(expected, outcome.Outcome);
    }

    [Fact]
    public async Task The_consoles_handler_grants_only_what_a_rule_permits()
    {
        var policyFile = Path.GetTempFileName();
        File.WriteAllText(policyFile, """
            { "rules": [ { "id": "administrators may do everything", "effect": "Permit",
              "match": [ { "category": "urn:oasis:names:tc:xacml:1.0:subject-category:access-subject", "name": "role", "values": [ "AdminUI Administrator" ] } ] } ] }
            """);
        var services = new ServiceCollection();
        services.AddPolicyEnforcementPoint().AddPolicyFile(policyFile).AddClaimsAttributeValueProvider(null);
        using var provider = services.BuildServiceProvider();
        var accessor = provider.GetRequiredService<IHttpContextAccessor>();

        async Task<bool> CanDelete(string role)
        {
            accessor.HttpContext = new DefaultHttpContext { User = UserWithRole(role) };
            using var scope = provider.CreateScope();
            var handler = new EnforcerAuthorizationHandler(scope.ServiceProvider.GetRequiredService<IPolicyEnforcementPoint>());
            return (await handler.CanDelete(new GalviZa.Manager.BusinessLogic.Entities.Services.DuendeClient())).IsAuthorized;
        }

        Assert.True(await CanDelete("AdminUI Administrator"));
        // No rule applies to a reader
        Assert.False(await CanDelete("AdminUI Reader"));
    }

    [Fact]
    public async Task A_permit_is_a_deny_unless_a_handler_carries_out_its_obligation()
    {
        var policyFile = Path.GetTempFileName();
        File.WriteAllText(policyFile, """
            { "rules": [ { "id": "mask the subject", "effect": "Permit", "obligations": [ { "name": "urn:cydetra:names:enforcer:1.1:action:mask",
              "arguments": [ { "category": "urn:oasis:names:tc:xacml:1.0:subject-category:access-subject", "name": "ResourceSubject", "values": [ "" ] } ] } ] } ] }
            """);
        var services = new ServiceCollection();
        services.AddPolicyEnforcementPoint().AddPolicyFile(policyFile);
        using var scope = services.BuildServiceProvider().CreateScope();
        var pep = scope.ServiceProvider.GetRequiredService<IPolicyEnforcementPoint>();
        var request = new AdminUiAuthorizationContext("user", "view") { ResourceSubject = "alice" };
        var masking = new MaskingOutcomeActionHandler();

        Assert.Equal(PolicyOutcome.Permit, (await pep.Evaluate(request, new[] { masking }, CancellationToken.None)).Outcome);
        Assert.Equal(PolicyOutcome.Deny, (await pep.Evaluate(request)).Outcome);
        masking.ApplyMask(request);
        Assert.Null(request.ResourceSubject);
    }

    [Theory]
    [InlineData("AdminUI Administrator", HttpStatusCode.OK, "deleted client-1")]
    [InlineData("AdminUI Reader", HttpStatusCode.Forbidden, "[{\"Reason\":\"The AdminUI Administrator role is needed\"}]")]
    public async Task An_action_guarded_by_EnforcerAuthorization_runs_only_when_permitted(string role, HttpStatusCode status, string body)
    {
        var builder = WebApplication.CreateBuilder();
        builder.WebHost.UseTestServer();
        builder.Services.AddControllers().AddApplicationPart(typeof(EnforcerTests).Assembly);
        builder.Services.AddPolicyEnforcementPoint().AddPolicyFile(PolicyFile).AddClaimsAttributeValueProvider(null)
            .AddDefaultAdviceHandling().AddParameterizedJsonApiDenyHandler<AccessDenied>(null);
        await using var app = builder.Build();
        app.Use((context, next) => { context.User = UserWithRole(context.Request.Headers["X-Role"]); return next(context); });
        app.MapControllers();
        await app.StartAsync();

        var request = new HttpRequestMessage(HttpMethod.Delete, "/clients/client-1");
        request.Headers.Add("X-Role", role);
        var response = await app.GetTestClient().SendAsync(request);

        Assert.Equal(status, response.StatusCode);
        Assert.Equal(body, await response.Content.ReadAsStringAsync());
        // The list's resource argument is left out of the request: it adds no resource value.
        var list = new HttpRequestMessage(HttpMethod.Get, "/clients");
        list.Headers.Add("X-Role", role);
        Assert.Equal(status, (await app.GetTestClient().SendAsync(list)).StatusCode);
    }

    [EnforcerAdvice("access-denied")]
    public class AccessDenied
    {
        [PolicyAttributeValue(AttributeCategories.Resource, "reason", MustBePresent = true)]
        public string Reason { get; set; }
    }
}

public class GuardedClientsController : Controller
{
    [HttpDelete("/clients/{id}")]
    [EnforcerAuthorization(ResourceType = "client", Action = "delete")]
    public IActionResult Delete(string id) => Content("deleted " + id);

    [HttpGet("/clients")]
    [EnforcerAuthorization(ResourceType = "client", Action = "view")]
    public IActionResult List([AuthorizationResource] string filter) => Content("listed");
}
