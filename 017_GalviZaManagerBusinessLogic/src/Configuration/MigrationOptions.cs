namespace GalviZa.Manager.BusinessLogic.Configuration;

/// <summary>
/// Values are explicit and not sequential, so persisted or configured numbers depend on them
/// staying unchanged.
/// </summary>
public enum MigrationOptions
{
    All = 2,
    IdentityOnly = 5,
    IdentityServerOnly = 3,
    AdminUI = 6,
    None = 7
}
