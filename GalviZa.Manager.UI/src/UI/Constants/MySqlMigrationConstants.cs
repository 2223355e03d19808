/*
 * Holds the MySQL value generation strategy annotation name as a constant.
 */
namespace GalviZa.Manager.UI.Constants;

public class MySqlMigrationConstants
{
    public const string MySqlValueGenerationStrategy = "MySQL:ValueGenerationStrategy";
}
