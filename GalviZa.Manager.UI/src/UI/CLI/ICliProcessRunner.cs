/*
 * Declares the CLI operations: license key validation that returns an int, migrations, schema
 * check and database connection test.
 */
namespace GalviZa.Manager.UI.CLI;

public interface ICliProcessRunner
{
    int RunLicenseKeyValidation();

    void RunMigrations();

    void RunSchemaCheck();

    void TestDbConnection();
}
