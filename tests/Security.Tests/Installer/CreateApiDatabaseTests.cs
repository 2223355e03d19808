using System.Net;
using System.Net.Sockets;
using System.Reflection;
using Xunit;

namespace Security.Tests.Installer;

public class CreateApiDatabaseTests
{
    [Fact]
    public async Task Main_sends_a_GET_to_the_url_it_is_given()
    {
        var port = FreePort();
        using var listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        var received = listener.GetContextAsync();

        var main = Assembly.Load("CreateApiDatabase").GetType("CreateApiDatabase.Program")!
            .GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static)!;
        var run = Task.Run(() => main.Invoke(null, new object[] { new[] { $"http://127.0.0.1:{port}/api/database" } }));

        var context = await received.WaitAsync(TimeSpan.FromSeconds(30));
        Assert.Equal("GET", context.Request.HttpMethod);
        Assert.Equal("/api/database", context.Request.Url!.AbsolutePath);
        context.Response.StatusCode = 200;
        context.Response.Close();
        await run.WaitAsync(TimeSpan.FromSeconds(30));
    }

    private static int FreePort()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }
}
