using System.Diagnostics;
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Net.Sockets;
using System.Text.Json;
using Xunit;

namespace Security.Tests.Program;

/// <summary>
/// The started program (its app.Run path) with the sign-in authority stand-in, both as processes on
/// this machine: the health check, the users, UI configuration and licence info endpoints refused
/// without credentials and answered with the authority's access token (no licence: starter mode); a
/// browser's sign-in through the authority.
/// </summary>
public class StartedProgramTests : IDisposable
{
    private readonly string folder = ProgramSwitchesTests.NewFolder();
    private readonly List<Process> processes = new();

    /// <summary>
    /// Port 0 lets the OS pick an unused port. The listener is stopped so the started process can
    /// bind that port.
    /// </summary>
    internal static string FreeUrl()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return $"http://127.0.0.1:{port}";
    }

    /// <summary>
    /// Connection failures are retried every 500 ms, up to 120 times (about a minute); the next
    /// failure propagates. Any HTTP response, even an error status, returns at once.
    /// </summary>
    private static async Task<HttpResponseMessage> WaitFor(HttpClient client, string url)
    {
        for (var i = 0; ; i++)
        {
            try
            {
                return await client.GetAsync(url);
            }
            catch (HttpRequestException) when (i < 120)
            {
                await Task.Delay(500);
            }
        }
    }

    private void Launch(ProcessStartInfo start) => processes.Add(Process.Start(start)!);

    /// <summary>Starts the authority stand-in (its console client redirecting to the program's port) and the migrated program; waits for both.</summary>
    private async Task<(string Authority, string Ui)> StartAsync(HttpClient client)
    {
        var (authority, ui) = (FreeUrl(), FreeUrl());
        // The authority's dll path comes from the program's by swapping the file name and the
        // folder.
        var authorityDll = ProgramSwitchesTests.ProgramDll.Replace("GalviZa.Manager.UI.dll", "Authority.dll").Replace("GalviZa.Manager.UI", "stubs/Authority");
        var standIn = new ProcessStartInfo("dotnet", new[] { authorityDll, "--urls", authority }) { WorkingDirectory = Path.GetDirectoryName(authorityDll)! };
        // Double underscores map to the configuration key Authority:Clients:0:RedirectUris:0. This
        // lets the authority accept the program's callback on its freshly picked port.
        standIn.Environment["Authority__Clients__0__RedirectUris__0"] = $"{ui}/signin-oidc";
        Launch(standIn);
        // Migration has to finish before the program starts. Output is read to the end before
        // WaitForExit so a full stdout pipe cannot block the child.
        using (var migrate = Process.Start(ProgramSwitchesTests.Start(folder, "-migrate", "All"))!)
        {
            await migrate.StandardOutput.ReadToEndAsync();
            migrate.WaitForExit();
        }
        var program = ProgramSwitchesTests.Start(folder, "--urls", ui);
        (program.RedirectStandardOutput, program.RedirectStandardError) = (false, false);
        (program.Environment["AuthorityUrl"], program.Environment["UiUrl"]) = (authority, ui);
        Launch(program);

        // The program's health check must answer 200. The authority only has to answer at all
        // before the tests call it.
        Assert.Equal(HttpStatusCode.OK, (await WaitFor(client, $"{ui}/healthcheck/checkui")).StatusCode);
        await WaitFor(client, $"{authority}/.well-known/openid-configuration");
        return (authority, ui);
    }

    [Fact]
    public async Task Serves_the_health_check_and_answers_signed_in_calls_only_in_starter_mode()
    {
        // Redirects are not followed, so the login response's Location header can be checked.
        using var client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
        var (authority, ui) = await StartAsync(client);
        var user = new { username = "anon1", email = "anon1@example.com", password = "Password123!" };
        Assert.Equal(HttpStatusCode.Unauthorized, (await client.GetAsync($"{ui}/users")).StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, (await client.PostAsJsonAsync($"{ui}/users", user)).StatusCode);

        var token = await client.PostAsync($"{authority}/connect/token", new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["grant_type"] = "client_credentials", ["client_id"] = "admin_ui_machine", ["client_secret"] = "secret", ["scope"] = "admin_api"
        }));
        var accessToken = (await token.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("access_token").GetString();
        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);

        var users = await client.GetFromJsonAsync<JsonElement>($"{ui}/users");
        // Before the POST, the only user is the one the program creates at start-up.
        Assert.Equal("info@admin-bootstrap.example", Assert.Single(users.GetProperty("results").EnumerateArray()).GetProperty("username").GetString());
        Assert.Equal(HttpStatusCode.Created, (await client.PostAsJsonAsync($"{ui}/users", user)).StatusCode);
        var login = await client.GetAsync($"{ui}/auth/login");
        // With a bearer token already sent, login redirects straight to /auth.
        Assert.Equal($"{ui}/auth", login.Headers.Location?.ToString());
        Assert.Equal(HttpStatusCode.OK, (await client.GetAsync($"{ui}/uiconfiguration")).StatusCode);
        var license = await client.GetFromJsonAsync<JsonElement>($"{ui}/license");
        Assert.Equal("Starter", license.GetProperty("licenseType").GetString());
    }

    [Fact]
    public async Task A_browser_signs_in_through_the_authority_into_the_console_cookie()
    {
        var cookies = new CookieContainer();
        // Redirects are followed and cookies kept, so one GetAsync runs the whole sign-in round
        // trip.
        using var client = new HttpClient(new HttpClientHandler { CookieContainer = cookies });
        var (_, ui) = await StartAsync(client);
        Assert.False((await client.GetFromJsonAsync<JsonElement>($"{ui}/auth/isauthenticated")).GetProperty("isAuthenticated").GetBoolean());

        // the login challenge goes to the authority, which signs its user in and sends the code back to /signin-oidc
        var login = await client.GetAsync($"{ui}/auth/login");

        // This is the URI of the last request after all redirects were followed.
        Assert.Equal($"{ui}/auth", login.RequestMessage!.RequestUri!.ToString());
        Assert.Contains(cookies.GetCookies(new Uri(ui)), cookie => cookie.Name == ".AspNetCore.Cookies");
        var state = await client.GetFromJsonAsync<JsonElement>($"{ui}/auth/isauthenticated");
        Assert.Equal((true, "admin"), (state.GetProperty("isAuthenticated").GetBoolean(), state.GetProperty("username").GetString()));
        Assert.Equal(HttpStatusCode.OK, (await client.GetAsync($"{ui}/users")).StatusCode);
    }

    /// <summary>
    /// Kill(true) ends each process tree. Pooled SQLite connections in this process can keep
    /// database files open, which would make the folder delete fail.
    /// </summary>
    public void Dispose()
    {
        foreach (var process in processes)
        {
            if (!process.HasExited) process.Kill(true);
            process.WaitForExit();
            process.Dispose();
        }
        Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
        Directory.Delete(folder, true);
    }
}
