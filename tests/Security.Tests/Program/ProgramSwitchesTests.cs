using System.Diagnostics;
using Microsoft.Data.Sqlite;
using MigrationRunner;
using Xunit;

namespace Security.Tests.Program;

/// <summary>
/// The program's switches, run as the installer runs them: the built program in a process, in a
/// working folder of its own holding its settings file, with SQLite databases set by the environment.
/// </summary>
public class ProgramSwitchesTests : IDisposable
{
    private readonly string folder = NewFolder();

    internal static string ProgramDll => Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../018_GalviZaManager/bin",
        new DirectoryInfo(AppContext.BaseDirectory).Parent!.Name, "net10.0/GalviZa.Manager.UI.dll"));

    internal static string NewFolder()
    {
        var folder = Directory.CreateTempSubdirectory("adminui-").FullName;
        File.Copy(Path.Combine(Path.GetDirectoryName(ProgramDll)!, "appsettings.json"), Path.Combine(folder, "appsettings.json"));
        return folder;
    }

    internal static ProcessStartInfo Start(string folder, params string[] args)
    {
        var start = new ProcessStartInfo("dotnet") { WorkingDirectory = folder, RedirectStandardOutput = true, RedirectStandardError = true };
        start.ArgumentList.Add(ProgramDll);
        foreach (var arg in args) start.ArgumentList.Add(arg);
        start.Environment["DbProvider"] = "Sqlite";
        foreach (var (key, name) in new[] { ("IdentityConnectionString", "identity"), ("IdentityServerConnectionString", "configuration"),
                     ("OperationalConnectionString", "operational"), ("AuditRecordsConnectionString", "audit"), ("DataProtectionConnectionString", "dataprotection") })
        {
            start.Environment[key] = $"Data Source={Path.Combine(folder, name + ".db")}";
        }
        return start;
    }

    private (int ExitCode, string Output) Run(params string[] args)
    {
        using var process = Process.Start(Start(folder, args))!;
        var output = process.StandardOutput.ReadToEndAsync();
        var error = process.StandardError.ReadToEndAsync();
        process.WaitForExit();
        return (process.ExitCode, output.Result + error.Result);
    }

    private object? Query(string database, string sql)
    {
        using var connection = new SqliteConnection($"Data Source={Path.Combine(folder, database + ".db")}");
        connection.Open();
        using var command = connection.CreateCommand();
        command.CommandText = sql;
        return command.ExecuteScalar();
    }

    private string Tables(string database) => (string)Query(database, "SELECT group_concat(name, ' ') FROM sqlite_master WHERE type = 'table'")!;

    [Fact]
    public void Migrate_all_creates_every_configured_database()
    {
        Assert.Equal(0, Run("-migrate", "All").ExitCode);

        Assert.Contains("AspNetUsers", Tables("identity"));
        foreach (var table in new[] { "Clients", "ExtendedClients", "ServiceProviders", "SamlArtifacts", "RelyingParties" })
        {
            Assert.Contains(table, Tables("configuration"));
        }
        Assert.Contains("PersistedGrants", Tables("operational"));
        Assert.Contains("AuditEntries", Tables("audit"));
        Assert.Contains("DataProtectionKeys", Tables("dataprotection"));
    }

    [Fact]
    public async Task MigrationRunner_migrates_one_store_through_the_program()
    {
        var result = await new AdminUIMigrationRunner(ProgramDll, folder).RunAuditMigration("Sqlite", $"Data Source={Path.Combine(folder, "other.db")}");

        Assert.True(result.Successful, result.ErrorMessage);
        Assert.Contains("AuditEntries", Tables("other"));
    }

    [Fact]
    public void Bootstrap_seeds_the_console_client()
    {
        Assert.Equal(0, Run("-migrate", "All").ExitCode);

        Assert.Equal(0, Run("-bootstrap").ExitCode);

        Assert.Equal(1L, Query("configuration", "SELECT COUNT(*) FROM Clients WHERE ClientId = 'admin_ui'"));
    }

    [Fact]
    public void Test_reports_each_connection()
    {
        Assert.Equal(0, Run("-migrate", "Identity").ExitCode);

        var result = Run("-test");

        Assert.Contains("Successfully connected to: identity connection", result.Output);
        Assert.Contains("Testing connection to: audit records connection", result.Output);
        Assert.DoesNotContain("Successfully connected to: audit records connection", result.Output);
    }

    [Fact]
    public void Schema_reports_the_missing_tables_and_columns()
    {
        Query("identity", "CREATE TABLE AspNetUsers (Id TEXT PRIMARY KEY, UserName TEXT)");

        var result = Run("-schema", "Identity");

        Assert.Contains("SchemaCheckerResultStart {\"Exists\":true,\"IsValid\":false", result.Output);
        Assert.Contains("Database does not contain table aspnetroles", result.Output);
        Assert.Contains("Database table aspnetusers does not contain column email", result.Output);
    }

    [Fact]
    public void Validatelicense_refuses_a_made_up_key()
    {
        var result = Run("-validatelicense", "made-up-licence-key");

        Assert.Equal(255, result.ExitCode);
        Assert.Contains("License Invalid", result.Output);
    }

    public void Dispose()
    {
        SqliteConnection.ClearAllPools();
        Directory.Delete(folder, true);
    }
}
