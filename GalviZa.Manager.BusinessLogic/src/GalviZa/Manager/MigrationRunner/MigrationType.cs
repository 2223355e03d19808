/*
 * Names the migration sets a runner can target. Unknown holds zero, so an unset field of this type
 * reads as Unknown.
 */
namespace GalviZa.Manager.MigrationRunner
{
    public enum MigrationType
    {
        Unknown = 0,
        All = 1,
        IdentityServerOnly = 2,
        IdentityOnly = 3,
        AdminUI = 4,
        Configuration = 5,
        ExtendedConfiguration = 6,
        Operational = 7,
        Identity = 8,
        Audit = 9,
        Saml = 10,
        WsFed = 11,
        DataProtection = 12,
    }
}
