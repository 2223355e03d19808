namespace MigrationRunner
{
    /// <summary>
    /// The migrations that the installer offers, one per database schema; each is run through the
    /// matching <see cref="AdminUIMigrationRunner" /> method.
    /// </summary>
    public enum MigrationType
    {
        /// <summary>
        /// IdentityServer configuration and operational stores (RunIdentityServerMigrations).
        /// </summary>
        IdentityServer,

        /// <summary>
        /// AdminUI's extended configuration (RunExtendedConfigurationMigration).
        /// </summary>
        AdminUI,

        /// <summary>
        /// WS-Federation relying parties (RunWsFedMigration).
        /// </summary>
        WSFed,

        /// <summary>
        /// SAML service providers (RunSamlMigration).
        /// </summary>
        SAML,

        /// <summary>
        /// Audit trail (RunAuditMigration).
        /// </summary>
        Audit,

        /// <summary>
        /// Users, roles and claim types (RunIdentityMigration).
        /// </summary>
        Identity
    }
}
