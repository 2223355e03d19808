namespace GalviZa.Manager.BusinessLogic.Configuration
{
    /// <summary>
    /// Configuration store for generic configuration values for the AdminBackend project
    /// </summary>
    public interface IAdminUIOptions
    {
        /// <summary>
        /// Selects which identity store the back end works against, so options from only one of the
        /// store-specific settings interfaces apply.
        /// </summary>
        IdentityType IdentityType { get; }
        MigrationOptions MigrationOptions { get; }
        DatabaseConnectionFactoryType DatabaseConnectionFactoryType { get; }
    }
}
