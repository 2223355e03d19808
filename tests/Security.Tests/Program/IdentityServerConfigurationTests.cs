using System.Diagnostics;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Interfaces.Services;
using GalviZa.Manager.Models;
using GalviZa.Manager.UI.Duende.Controllers.Internal;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.DependencyInjection;
using ModelContextProtocol.Client;
using ModelContextProtocol.Protocol;
using Xunit;

namespace Security.Tests.Program;

/// <summary>
/// One program (ProgramHost) signing its API and MCP callers in with the authority stand-in, run as a
/// process; the stand-in also knows an MCP assistant client (set through its configuration).
/// </summary>
public sealed class AuthorityAndProgram : IAsyncLifetime
{
    /// <summary>
    /// Both values must match between the authority process's configuration and the client the MCP
    /// test creates in the program; otherwise the authorize and token requests are refused.
    /// </summary>
    public const string Assistant = "mcp_assistant", Callback = "http://localhost/callback";

    private Process authority = null!;

    public string AuthorityUrl { get; } = StartedProgramTests.FreeUrl();

    public ProgramHost Host { get; private set; } = null!;

    public async Task InitializeAsync()
    {
        // The file name is replaced before the folder name, because the second Replace would also
        // rewrite "GalviZa.Manager.UI.dll". For example,
        // ".../GalviZa.Manager.UI/bin/Debug/net10.0/GalviZa.Manager.UI.dll" becomes
        // ".../stubs/Authority/bin/Debug/net10.0/Authority.dll".
        var dll = ProgramSwitchesTests.ProgramDll.Replace("GalviZa.Manager.UI.dll", "Authority.dll").Replace("GalviZa.Manager.UI", "stubs/Authority");
        // The authority runs from its own output folder, so relative paths resolve there and not
        // in the test's folder. The Clients__2 keys bind the assistant as list entry 2 through the
        // double-underscore environment keys.
        var start = new ProcessStartInfo("dotnet", new[] { dll, "--urls", AuthorityUrl }) { WorkingDirectory = Path.GetDirectoryName(dll)! };
        (start.Environment["Authority__Clients__2__ClientId"], start.Environment["Authority__Clients__2__RedirectUris__0"]) = (Assistant, Callback);
        (start.Environment["Authority__Clients__2__Scopes__0"], start.Environment["Authority__Clients__2__Scopes__1"]) = ("openid", "admin_api");
        // Start does not wait for the authority to listen; SignInAssistant retries until it
        // answers.
        authority = Process.Start(start)!;
        // This overrides the host's default AuthorityUrl, because ProgramHost applies the given
        // settings last.
        Host = await ProgramHost.StartAsync(("AuthorityUrl", AuthorityUrl));
    }

    public async Task DisposeAsync()
    {
        await Host.DisposeAsync();
        // Kill(true) ends the whole process tree. The wait then ensures it has exited before the
        // handle is released.
        authority.Kill(true);
        authority.WaitForExit();
        authority.Dispose();
    }
}

/// <summary>
/// Identity resources, protected resources, their scopes and clients through the program's internal
/// controllers, and the identity resource and scope tools through its MCP endpoint.
/// </summary>
public class IdentityServerConfigurationTests(AuthorityAndProgram fixture) : IClassFixture<AuthorityAndProgram>
{
    /// <summary>
    /// Any ObjectResult is accepted (Ok, CreatedAtAction and the like), but its Value must be
    /// exactly T.
    /// </summary>
    private static T Value<T>(IActionResult result) => Assert.IsType<T>(Assert.IsAssignableFrom<ObjectResult>(result).Value);

    [Fact]
    public async Task An_identity_resource_is_created_and_its_claims_replaced()
    {
        await using var scope = fixture.Host.Scope();
        var controller = scope.ServiceProvider.GetRequiredService<IIdentityResourcesInternalController>();
        Assert.IsType<CreatedAtActionResult>(await controller.Create(new CreateIdentityResourceDto { Name = "employee", DisplayName = "Employee", AllowedClaims = ["email", "name"] }));
        // The id is looked up by name rather than read from the Created result.
        var id = (await scope.ServiceProvider.GetRequiredService<IIdentityResourceService>().GetByIdentityResourceName("employee")).Id;
        var dto = Value<IdentityResourceDto>(await controller.GetById(id));

        dto.AllowedClaims = ["name", "given_name"];
        Assert.IsType<NoContentResult>(await controller.Update(id, dto));

        // The claims are sorted because their stored order is not part of the rule. The update
        // replaces the set: "email" is dropped and "given_name" is added.
        Assert.Equal(["given_name", "name"], Value<IdentityResourceDto>(await controller.GetById(id)).AllowedClaims.Order());
    }

    [Fact]
    public async Task A_reserved_identity_resource_is_not_updated()
    {
        await using var scope = fixture.Host.Scope();
        var controller = scope.ServiceProvider.GetRequiredService<IIdentityResourcesInternalController>();
        // "profile" exists because UseAdminUI runs the bootstrap when ProgramHost starts.
        var id = (await scope.ServiceProvider.GetRequiredService<IIdentityResourceService>().GetByIdentityResourceName("profile")).Id;

        // The form's body carries no NonEditable flag: the stored one decides.
        Assert.IsType<BadRequestObjectResult>(await controller.Update(id, new IdentityResourceDto { Id = id, Name = "profile", DisplayName = "Profile", AllowedClaims = ["name"] }));
    }

    [Fact]
    public async Task A_protected_resource_is_read_back_with_the_date_it_was_created()
    {
        await using var scope = fixture.Host.Scope();
        var controller = scope.ServiceProvider.GetRequiredService<IProtectedResourcesInternalController>();
        Assert.IsType<CreatedAtActionResult>(await controller.Create(new CreateProtectedResourceDto { Name = "payroll", DisplayName = "Payroll", AllowedClaims = ["email"] }));
        var id = (await scope.ServiceProvider.GetRequiredService<IApiResourceService>().GetByApiResourceName("payroll")).Id;

        var dto = Value<ProtectedResourceDto>(await controller.GetById(id));

        Assert.Equal(["email"], dto.AllowedClaims);
        // The window is measured against UtcNow, so Created is expected in UTC. It allows ten
        // minutes for a slow run and one minute of clock skew.
        Assert.InRange(dto.Created, DateTime.UtcNow.AddMinutes(-10), DateTime.UtcNow.AddMinutes(1));
    }

    [Fact]
    public async Task Saving_a_scope_s_form_replaces_its_claims()
    {
        await using var scope = fixture.Host.Scope();
        var controller = scope.ServiceProvider.GetRequiredService<IProtectedResourcesInternalController>();
        var service = scope.ServiceProvider.GetRequiredService<IApiResourceService>();
        await controller.Create(new CreateProtectedResourceDto { Name = "invoices", DisplayName = "Invoices" });
        var id = (await service.GetByApiResourceName("invoices")).Id;
        Assert.IsType<OkResult>(await controller.AddScope(id, new ScopeDto { Name = "invoices.read", UserClaims = ["email", "name"], Properties = [] }));

        // The form carries no Name; the scope is chosen by the name in the route. The claims are
        // replaced, not merged, so "email" goes.
        Assert.IsType<NoContentResult>(await controller.UpdateScope(id, "invoices.read", new ScopeDto { DisplayName = "Read", UserClaims = ["name", "role"], Properties = [] }));
        Assert.Equal(["name", "role"], (await service.GetScopeByName("invoices.read")).UserClaims.Order());

        // An empty list clears every claim rather than leaving the existing ones unchanged.
        Assert.IsType<NoContentResult>(await controller.UpdateScope(id, "invoices.read", new ScopeDto { DisplayName = "Read", UserClaims = [], Properties = [] }));
        Assert.Empty((await service.GetScopeByName("invoices.read")).UserClaims);
    }

    [Fact]
    public async Task A_renamed_client_keeps_exactly_the_lists_sent()
    {
        await using var scope = fixture.Host.Scope();
        var controller = scope.ServiceProvider.GetRequiredService<IClientsInternalController>();
        var created = await controller.Create(new CreateClientDto
        {
            ClientType = GenericClientType.ServerSide, ClientId = "billing", ClientName = "Billing", AllowedScopes = ["openid"],
            RedirectUris = ["https://billing.localhost/signin-oidc"], AllowedCorsOrigins = ["https://billing.localhost"],
            ClientSecrets = [new CreateSecretDto { Type = "SharedSecret", Value = "billing-secret" }]
        });
        // Create answers with the whole ClientDto, so the id and the server-filled lists come from
        // it.
        var dto = Value<ClientDto>(created);

        dto.ClientName = "Billing portal";
        (dto.RedirectUris, dto.AllowedCorsOrigins) = (["https://portal.localhost/signin-oidc"], ["https://portal.localhost"]);
        dto.Claims = [new ClaimDto("department", "billing")];
        Assert.IsType<NoContentResult>(await controller.Update(dto.Id, dto));

        var read = Value<ClientDto>(await controller.GetById(dto.Id));
        Assert.Equal("Billing portal", read.ClientName);
        Assert.Equal(["https://portal.localhost/signin-oidc"], read.RedirectUris);
        Assert.Equal(["https://portal.localhost"], read.AllowedCorsOrigins);
        // The grant types were never sent on create. Whatever Create set for a ServerSide client
        // must come back unchanged after the update.
        Assert.Equal(dto.AllowedGrantTypes, read.AllowedGrantTypes);
        Assert.Equal("department", Assert.Single(read.Claims).Type);
        // The secret given on create survives, since the dto sent back is the one read.
        Assert.Single(read.ClientSecrets);
    }

    [Fact]
    public async Task The_mcp_endpoint_lists_and_runs_the_identity_resource_and_scope_tools()
    {
        string ledger;
        // The setup runs in its own scope as the signed-in administrator. The MCP calls below
        // authenticate with the bearer token instead.
        await using (var scope = fixture.Host.Scope())
        {
            // The assistant's client may use the identity provider's MCP scopes.
            Assert.IsType<CreatedAtActionResult>(await scope.ServiceProvider.GetRequiredService<IClientsInternalController>().Create(new CreateClientDto
            {
                ClientType = GenericClientType.Native, ClientId = AuthorityAndProgram.Assistant, ClientName = "Assistant", RedirectUris = [AuthorityAndProgram.Callback],
                AllowedScopes = ["openid", "admin_mcp_idp.read", "admin_mcp_idp.write", "admin_mcp_idp.delete"]
            }));
            // The ledger resource supplies the protectedResourceId that create_scope needs.
            await scope.ServiceProvider.GetRequiredService<IProtectedResourcesInternalController>().Create(new CreateProtectedResourceDto { Name = "ledger", DisplayName = "Ledger" });
            ledger = (await scope.ServiceProvider.GetRequiredService<IApiResourceService>().GetByApiResourceName("ledger")).Id;
        }

        // This client talks to the in-memory test server. Only the sign-in goes over the network
        // to the authority process.
        var http = fixture.Host.Server.CreateClient();
        // The token is requested with openid and admin_api, the scopes the authority's
        // configuration gives this client.
        http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", await SignInAssistant());
        await using var mcp = await McpClient.CreateAsync(new HttpClientTransport(new HttpClientTransportOptions { Endpoint = new Uri(http.BaseAddress!, "/mcp") }, http));

        var tools = (await mcp.ListToolsAsync()).Select(x => x.Name).ToList();
        // The listed tools must all be present; other tools may be listed too.
        Assert.Superset(new HashSet<string> { "create_identity_resource", "get_identity_resources", "update_identity_resource", "create_scope", "get_scopes", "update_scope", "delete_scope" }, tools.ToHashSet());

        await mcp.CallToolAsync("create_identity_resource", new Dictionary<string, object?> { ["name"] = "badge", ["displayName"] = "Badge", ["description"] = "Badge number", ["allowedClaims"] = new[] { "email" } });
        // The quotes make this match the display name as a JSON string. Without them, "Badge"
        // would also match the description "Badge number".
        Assert.Contains("\"Badge\"", Text(await mcp.CallToolAsync("get_identity_resources", new Dictionary<string, object?> { ["name"] = "badge" })));

        await mcp.CallToolAsync("create_scope", new Dictionary<string, object?> { ["protectedResourceId"] = ledger, ["name"] = "ledger.write", ["displayName"] = "Write the ledger", ["description"] = "" });
        // Searching with "ledger" is expected to find the scope named "ledger.write".
        Assert.Contains("Write the ledger", Text(await mcp.CallToolAsync("get_scopes", new Dictionary<string, object?> { ["name"] = "ledger" })));
    }

    private static string Text(CallToolResult result)
    {
        // IsError is nullable, so both null and false pass.
        Assert.NotEqual(true, result.IsError);
        // Exactly one content block is expected, and it must be text.
        return Assert.IsType<TextContentBlock>(Assert.Single(result.Content)).Text;
    }

    /// <summary>The stand-in signs its user (an administrator) in to the assistant's client: code flow.</summary>
    private async Task<string> SignInAssistant()
    {
        // Redirects are not followed, because nothing listens at the callback. The code is read
        // from the Location header instead.
        using var web = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
        var authorize = $"{fixture.AuthorityUrl}/connect/authorize?response_type=code&scope=openid%20admin_api&client_id={AuthorityAndProgram.Assistant}&redirect_uri={Uri.EscapeDataString(AuthorityAndProgram.Callback)}&state=s";
        HttpResponseMessage answer = null!;
        // Only connection failures are retried, every 500 ms. With i from 0, 120 retries give
        // about a minute, and the 121st failure propagates. Any HTTP answer ends the loop.
        for (var i = 0; answer == null; i++)
        {
            try
            {
                answer = await web.GetAsync(authorize);
            }
            catch (HttpRequestException) when (i < 120)
            {
                await Task.Delay(500);
            }
        }

        // If the authority answers without a redirect, Location is null and this throws.
        var code = QueryHelpers.ParseQuery(answer.Headers.Location!.Query)["code"].ToString();
        // The code is exchanged with the same client_id and redirect_uri that were sent to
        // authorize; no client secret is sent.
        var token = await web.PostAsync($"{fixture.AuthorityUrl}/connect/token", new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["grant_type"] = "authorization_code", ["client_id"] = AuthorityAndProgram.Assistant, ["code"] = code, ["redirect_uri"] = AuthorityAndProgram.Callback
        }));
        return (await token.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("access_token").GetString()!;
    }
}
