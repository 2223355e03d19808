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
    None = 7,
    // The Duende settings' choices (AdminUIConfiguration maps each to its MigrationType).
    AlreadyExistingSchema = 8,
    Duende = 9,
    GalviZa = 10,
    Both = 11
}
