namespace GalviZa.Manager.BusinessLogic.License
{
    /// <summary>
    /// Security audience (intended recipient) of the license
    /// </summary>
    public enum LicenseAudience
    {
        /// <summary>
        /// Numbers are explicit and None is 0, so an unset audience reads as None.
        /// </summary>
        None = 0,
        AdminUI = 1,
        SAML2P = 2,
        WSFED = 3,
        DynamicAuth = 4,
        KeyManagement = 5,
        FIDO = 6,
        Enforcer = 7,
        SCIM = 8,
        RiskBasedAuthentication = 9,
        KeyRotation = 10
    }
}
