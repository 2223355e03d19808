/*
 * Shared licensing constants: an issue date string and organization name for legacy licenses, and
 * a two-month grace period.
 */
#nullable disable

namespace GalviZa.Manager.UI.License
{
    // Constant values related to licensing
    internal static class LicenseConstants
    {
        public const string LegacyIssueDate = "01/03/2018";
        public const string LegacyOrganization = "Legacy";

        public const int GracePeriodMonths = 2;
    }
}
