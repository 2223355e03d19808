/*
 * Fixed issue date and organisation given to every license read from the legacy format.
 */
namespace cydetra.tools.licensevalidator.License
{
    public static class LicenseConstants
    {
        public const string LegacyIssueDate="01/03/2018";
        public const string LegacyOrganization = "Legacy";
    }
}
