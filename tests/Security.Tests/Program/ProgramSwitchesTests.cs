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

    internal static string ProgramDll => Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../GalviZa.Manager.UI/bin",
        new DirectoryInfo(AppContext.BaseDirectory).Parent!.Name, "net10.0/GalviZa.Manager.UI.dll"));

    internal static string NewFolder()
    {
        var folder = Directory.CreateTempSubdirectory("adminui-").FullName;
        File.Copy(Path.Combine(Path.GetDirectoryName(ProgramDll)!, "appsettings.json"), Path.Combine(folder, "appsettings.json"));
        return folder;
    }

    private static readonly (string Key, string Name)[] Databases = { ("IdentityConnectionString", "identity"), ("IdentityServerConnectionString", "configuration"),
        ("OperationalConnectionString", "operational"), ("AuditRecordsConnectionString", "audit"), ("DataProtectionConnectionString", "dataprotection") };

    internal static ProcessStartInfo Start(string folder, params string[] args)
    {
        var start = new ProcessStartInfo("dotnet") { WorkingDirectory = folder, RedirectStandardOutput = true, RedirectStandardError = true };
        start.ArgumentList.Add(ProgramDll);
        foreach (var arg in args) start.ArgumentList.Add(arg);
        start.Environment["DbProvider"] = "Sqlite";
        foreach (var (key, name) in Databases)
        {
            start.Environment[key] = $"Data Source={Path.Combine(folder, name + ".db")}";
        }
        return start;
    }

    private (int ExitCode, string Output) Run(params string[] args) => Run(Start(folder, args));

    private static (int ExitCode, string Output) Run(ProcessStartInfo start)
    {
        using var process = Process.Start(start)!;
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

    [Theory]
    [InlineData("PostgreSql", "Host=127.0.0.1;Port=5432;Username=postgres;Password=postgres")]
    [InlineData("MySql", "Server=127.0.0.1;Port=3306;User=adminui;Password=adminui")]
    public void Migrate_all_creates_the_databases_on_a_server(string provider, string server)
    {
        System.Data.Common.DbConnection Connect(string database)
        {
            System.Data.Common.DbConnection connection = provider == "MySql" ? new MySqlConnector.MySqlConnection() : new Npgsql.NpgsqlConnection();
            connection.ConnectionString = $"{server};Database={database}";
            connection.Open();
            return connection;
        }
        var names = Databases.Select(database => database.Name).ToArray();
        using (var connection = Connect(provider == "MySql" ? "mysql" : "postgres"))
        {
            foreach (var name in names) Execute(connection, $"DROP DATABASE IF EXISTS adminui_test_{name}");
        }
        var start = Start(folder, "-migrate", "All");
        start.Environment["DbProvider"] = provider;
        foreach (var (key, name) in Databases)
        {
            start.Environment[key] = $"{server};Database=adminui_test_{name}";
        }

        using (var process = Process.Start(start)!)
        {
            var output = process.StandardOutput.ReadToEndAsync();
            process.StandardError.ReadToEnd();
            process.WaitForExit();
            Assert.True(process.ExitCode == 0, output.Result);
        }

        foreach (var (name, table) in names.Zip(new[] { "AspNetUsers", "Clients", "PersistedGrants", "AuditEntries", "DataProtectionKeys" }))
        {
            using var connection = Connect($"adminui_test_{name}");
            Assert.Equal(1L, Convert.ToInt64(Execute(connection, "SELECT COUNT(*) FROM information_schema.tables WHERE table_name = @table AND table_schema = " + (provider == "MySql" ? "DATABASE()" : "'public'"), table)));
        }
    }

    private static object? Execute(System.Data.Common.DbConnection connection, string sql, string? table = null)
    {
        using var command = connection.CreateCommand();
        command.CommandText = sql;
        var parameter = command.CreateParameter();
        (parameter.ParameterName, parameter.Value) = ("@table", table ?? "");
        command.Parameters.Add(parameter);
        return command.ExecuteScalar();
    }

    [Fact]
    public async Task MigrationRunner_migrates_one_store_through_the_program()
    {
        var result = await new AdminUIMigrationRunner(ProgramDll, folder).RunAuditMigration("Sqlite", $"Data Source={Path.Combine(folder, "other.db")}");

        Assert.True(result.Successful, result.ErrorMessage);
        Assert.Contains("AuditEntries", Tables("other"));
    }

    [Fact]
    public async Task MigrationRunner_reports_an_unsupported_provider_as_a_failure()
    {
        var result = await new AdminUIMigrationRunner(ProgramDll, folder).RunAuditMigration("Oracle", "Data Source=x");

        Assert.False(result.Successful);
        Assert.Contains("Unsupported DbProvider: Oracle", result.ErrorMessage);
    }

    [Fact]
    public async Task MigrationRunner_reports_an_invalid_existing_schema_as_a_failure()
    {
        Query("identity", "CREATE TABLE AspNetUsers (Id TEXT PRIMARY KEY, UserName TEXT)");

        var result = await new AdminUIMigrationRunner(ProgramDll, folder).RunIdentityMigration("Sqlite", $"Data Source={Path.Combine(folder, "identity.db")}");

        Assert.False(result.Successful);
        Assert.Contains("invalid Identity schema", result.ErrorMessage);
    }

    [Fact]
    public void Bootstrap_seeds_the_console_client_and_replaces_its_secret_when_the_setting_changes()
    {
        Assert.Equal(0, Run("-migrate", "All").ExitCode);

        Assert.Equal(0, Run("-bootstrap").ExitCode);

        Assert.Equal(1L, Query("configuration", "SELECT COUNT(*) FROM Clients WHERE ClientId = 'admin_ui'"));
        var rotated = Start(folder, "-bootstrap");
        rotated.Environment["AdminUIClientSecret"] = "rotated";
        Assert.Equal(0, Run(rotated).ExitCode);
        Assert.Equal(1L, Query("configuration", "SELECT COUNT(*) FROM ClientSecrets s JOIN Clients c ON c.Id = s.ClientId WHERE c.ClientId = 'admin_ui'"));
    }

    [Fact]
    public void Bootstrap_runs_again_after_the_webhook_resource_is_deleted()
    {
        Assert.Equal(0, Run("-migrate", "All").ExitCode);
        Assert.Equal(0, Run("-bootstrap").ExitCode);
        // Deleted as the console deletes a protected resource: its scope stays.
        Query("configuration", "PRAGMA foreign_keys = ON; DELETE FROM ApiResources WHERE Name = 'admin_ui_webhooks'; DELETE FROM ExtendedApiResources WHERE ApiResourceName = 'admin_ui_webhooks'");

        Assert.Equal(0, Run("-bootstrap").ExitCode);

        Assert.Equal(1L, Query("configuration", "SELECT COUNT(*) FROM ApiResources WHERE Name = 'admin_ui_webhooks'"));
        Assert.Equal(1L, Query("configuration", "SELECT COUNT(*) FROM ApiScopes WHERE Name = 'admin_ui_webhooks'"));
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
