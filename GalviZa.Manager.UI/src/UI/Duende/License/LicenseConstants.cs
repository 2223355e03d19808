/*
 * Fixed values for legacy licenses and a grace period of two months.
 */
namespace GalviZa.Manager.UI.Duende.License;

internal static class LicenseConstants
{
    public const string LegacyIssueDate = "01/03/2018";
    public const string LegacyOrganization = "Legacy";
    public const int GracePeriodMonths = 2;
}
