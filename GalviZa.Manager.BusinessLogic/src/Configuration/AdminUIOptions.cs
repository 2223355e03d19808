namespace GalviZa.Manager.BusinessLogic.Configuration;

/// <summary>
/// The generic options that an AddAdminUI callback may set before the configuration is validated.
/// </summary>
public class AdminUIOptions : IAdminUIOptions
{
    public IdentityType IdentityType { get; set; }
    public MigrationOptions MigrationOptions { get; set; } = MigrationOptions.None;
    public DatabaseConnectionFactoryType DatabaseConnectionFactoryType { get; set; }
}
