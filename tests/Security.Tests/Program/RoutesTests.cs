using System.Net;
using System.Net.Http.Json;
using Xunit;

namespace Security.Tests.Program;

/// <summary>One started program (ProgramHost) for the tests of its routes; without the console's pages, as its appsettings.json starts it.</summary>
public sealed class RoutesHost : IAsyncLifetime
{
    public ProgramHost Host { get; private set; } = null!;

    public async Task InitializeAsync() => Host = await ProgramHost.StartAsync(("ServeUi", "false"));

    public async Task DisposeAsync() => await Host.DisposeAsync();
}

/// <summary>
/// The program's routes as MVC serves them: only the console's controllers are routes, and the
/// internal controllers they hand a request to read that request's model state.
/// </summary>
public class RoutesTests(RoutesHost fixture) : IClassFixture<RoutesHost>
{
    [Fact]
    public async Task Base_classes_and_internal_tools_are_no_routes()
    {
        var client = fixture.Host.Server.CreateClient();

        foreach (var path in new[] { "/IdentityStore/ExecuteIdentityStoreAction", "/UsersMcpToolInternal/DeleteUser?subject=x", "/ClientsMcpToolInternal/GetClients", "/IdentityResourcesMcpToolsInternal/GetIdentityResources" })
        {
            Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync(path)).StatusCode);
        }
    }

    [Fact]
    public async Task An_identity_resource_without_a_name_is_refused_with_the_models_message()
    {
        var client = fixture.Host.Server.CreateClient();
        // Starter mode (no licence) signs its user in at /auth/conditionallogin, into the cookie.
        var login = await client.GetAsync("/auth/conditionallogin");
        client.DefaultRequestHeaders.Add("Cookie", login.Headers.GetValues("Set-Cookie").Select(cookie => cookie.Split(';')[0]));

        var response = await client.PostAsJsonAsync("/IdentityResources", new { name = "", displayName = "No name" });

        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        Assert.Contains("The Name field is required.", await response.Content.ReadAsStringAsync());
    }
}
