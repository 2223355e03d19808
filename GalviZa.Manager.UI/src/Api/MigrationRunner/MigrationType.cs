/*
 * Selects which schema, or group of schemas, a migration run targets.
 */
namespace GalviZa.Manager.Api.MigrationRunner
{
    public enum MigrationType
    {
        /// <summary>
        /// Unknown is the zero value, so an unset MigrationType defaults to it.
        /// </summary>
        Unknown,
        All,
        IdentityServerOnly,
        IdentityOnly,
        AdminUI,
        Configuration,
        ExtendedConfiguration,
        Operational,
        Identity,
        Audit,
        Saml,
        WsFed,
        DataProtection
    }
}
