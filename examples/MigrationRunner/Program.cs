// MigrationRunner: runs the program's migrations as the installer does, each in its own
// process of the built program (`-migrate TYPE -dbProvider P -connectionString C`), here on one
// SQLite file, and prints each result.
using MigrationRunner;

var program = Path.GetFullPath(args.Length > 0 ? args[0] : "GalviZa.Manager.UI/bin/Debug/net10.0/GalviZa.Manager.UI.dll");
var database = Path.Combine(Directory.CreateTempSubdirectory("migrationrunner-").FullName, "adminui.db");
var connectionString = $"Data Source={database}";
var runner = new AdminUIMigrationRunner(program, Path.GetDirectoryName(program)!);
Console.WriteLine($"{program} on {database}");

var migrations = new (string Name, Func<Task<MigrationResult>> Run)[]
{
    ("Identity", () => runner.RunIdentityMigration("Sqlite", connectionString)),
    ("IdentityServer (Configuration, Operational)", () => runner.RunIdentityServerMigrations("Sqlite", connectionString)),
    ("ExtendedConfiguration", () => runner.RunExtendedConfigurationMigration("Sqlite", connectionString)),
    ("Audit", () => runner.RunAuditMigration("Sqlite", connectionString)),
    ("Saml", () => runner.RunSamlMigration("Sqlite", connectionString)),
    ("WsFed", () => runner.RunWsFedMigration("Sqlite", connectionString)),
};
foreach (var (name, run) in migrations)
{
    var result = await run();
    Console.WriteLine($"{name}: {(result.Successful ? "succeeded" : "failed: " + result.ErrorMessage?.Trim())}");
}
