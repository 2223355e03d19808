/*
 * String constants describing legacy licences: an organisation name and an issue date held as
 * text.
 */
namespace IdentityServer4.Saml.License
{
    public static class LicenseConstants
    {
        public const string LegacyOrganization = "Legacy";
        public const string LegacyIssueDate = "01/03/2018";
    }
}
