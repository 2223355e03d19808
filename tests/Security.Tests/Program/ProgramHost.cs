using System.Security.Claims;
using GalviZa.Manager.BusinessLogic.Configuration;
using GalviZa.Manager.BusinessLogic.Configuration.Migrations;
using GalviZa.Manager.UI.Extensions.DependencyInjection;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Security.Tests.Program;

/// <summary>
/// The program built in this process as its start (src/Program.cs) builds it: Configure, AddAdminUI,
/// the switches' -migrate All, then UseAdminUI (which runs the bootstrap), on SQLite files in a folder
/// of its own, served by a test server. Tests reach its services and internal controllers through
/// <see cref="Scope"/>, and its routes through <see cref="Server"/>.
/// </summary>
public sealed class ProgramHost : IAsyncDisposable
{
    private readonly string folder = Directory.CreateTempSubdirectory("adminui-host-").FullName;

    public WebApplication App { get; private set; } = null!;

    public TestServer Server => App.GetTestServer();

    /// <summary>Starts the program; <paramref name="settings"/> are configuration keys the test sets (e.g. "FeatureFlags:EnableDynamicAuthentication").</summary>
    public static async Task<ProgramHost> StartAsync(params (string Key, string Value)[] settings)
    {
        var host = new ProgramHost();
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = host.folder, ApplicationName = "GalviZa.Manager.UI" });
        var configuration = new Dictionary<string, string?>
        {
            ["DbProvider"] = "Sqlite", ["AuthorityUrl"] = "http://127.0.0.1:5003", ["UiUrl"] = "http://localhost",
            ["RequireHttpsMetadata"] = "false", ["AdminUIClientId"] = "admin_ui", ["AdminUIClientSecret"] = "secret",
            ["LicenseKey"] = "none", ["FeatureFlags:EnableDynamicAuthentication"] = "Duende", ["FeatureFlags:EnableRoleClaims"] = "true",
        };
        foreach (var name in new[] { "Identity", "IdentityServer", "Operational", "AuditRecords", "DataProtection" })
        {
            configuration[name + "ConnectionString"] = $"Data Source={Path.Combine(host.folder, name + ".db")}";
        }
        foreach (var (key, value) in settings) configuration[key] = value;
        builder.Configuration.AddInMemoryCollection(configuration);
        builder.WebHost.UseTestServer();

        builder.Configure([]);
        builder.Services.AddAdminUI(new DuendeAdminUISettings(builder.Configuration), new AdminUIMigrationSettings(builder.Configuration));
        host.App = builder.Build();
        host.App.RunMigrations(MigrationType.All);
        host.App.UseAdminUI();
        await host.App.StartAsync();
        return host;
    }

    /// <summary>A request scope whose HttpContext (as the internal controllers read it) is signed in as the bootstrap's administrator, with the admin scope a token or the cookie carries.</summary>
    public AsyncServiceScope Scope()
    {
        var scope = App.Services.CreateAsyncScope();
        var accessor = scope.ServiceProvider.GetRequiredService<IHttpContextAccessor>();
        accessor.HttpContext = new DefaultHttpContext
        {
            RequestServices = scope.ServiceProvider,
            User = new ClaimsPrincipal(new ClaimsIdentity(new[] { new Claim("sub", "test-admin"), new Claim("name", "Test Admin"), new Claim("role", "AdminUI Administrator"), new Claim("scope", "admin_api") }, "Test", "name", "role"))
        };
        return scope;
    }

    public async ValueTask DisposeAsync()
    {
        await App.StopAsync();
        await App.DisposeAsync();
        SqliteConnection.ClearAllPools();
        Directory.Delete(folder, true);
    }
}
