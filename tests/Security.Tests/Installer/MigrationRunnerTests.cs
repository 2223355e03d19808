using MigrationRunner;
using Xunit;

namespace Security.Tests.Installer;

public class MigrationRunnerTests
{
    [Fact]
    public async Task ProcessRunner_runs_dotnet_and_returns_its_output()
    {
        var output = await new ProcessRunner().Run(new[] { "--version" }, Path.GetTempPath());

        Assert.Matches(@"^\d+\.\d+\.\d+", output.Trim());
    }

    [Fact]
    public async Task A_migration_whose_program_fails_is_reported_as_a_failure()
    {
        var runner = new AdminUIMigrationRunner(Path.Combine(Path.GetTempPath(), "missing-adminui.dll"), Path.GetTempPath());

        var result = await runner.RunIdentityServerMigrations("SqlServer", "Server=.;Database=x");

        Assert.False(result.Successful);
        Assert.False(string.IsNullOrEmpty(result.ErrorMessage));
    }
}
