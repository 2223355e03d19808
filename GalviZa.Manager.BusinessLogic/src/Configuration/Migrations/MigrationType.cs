/*
 * Lists every migration target, from single stores such as Identity, Audit or DataProtection to
 * combined runs such as All or GalviZaAndDuende.
 */
namespace GalviZa.Manager.BusinessLogic.Configuration.Migrations;

public enum MigrationType
{
    /// <summary>
    /// Unknown is the zero value, so an unassigned MigrationType reads as Unknown. Values are
    /// implicit, so reordering the members changes them.
    /// </summary>
    Unknown,
    None,
    All,
    IdentityServerOnly,
    OpenIddictOnly,
    IdentityOnly,
    AdminUI,
    Configuration,
    ExtendedConfiguration,
    Operational,
    OpenIddict,
    Identity,
    Audit,
    Saml,
    WsFed,
    DataProtection,
    CydetraDynamicAuth,
    AlreadyExistingSchema,
    Duende,
    GalviZa,
    GalviZaAndDuende
}
