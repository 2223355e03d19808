/*
 * Bit flags for OIDC client kinds, where All combines public and confidential (value 3).
 */
namespace GalviZa.Manager.BusinessLogic.Compliance.Models
{
    [System.Flags]
    public enum ClientTypeGrouping
    {
        None = 0,
        OidcPublic = 1 << 0,
        OidcConfidential = 1 << 1,
        All = OidcPublic | OidcConfidential
    }
}
