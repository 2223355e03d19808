/*
 * Chooses between the Default database connection factory and a Custom one.
 */
namespace GalviZa.Manager.BusinessLogic.Configuration;

public enum DatabaseConnectionFactoryType
{
    Default,
    Custom
}
