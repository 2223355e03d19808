/*
 * Fixed legacy license defaults and the grace period length in months.
 */
namespace GalviZa.Manager.BusinessLogic.License;

internal static class LicenseConstants
{
    public const string LegacyIssueDate = "01/03/2018";
    public const string LegacyOrganization = "Legacy";
    public const int GracePeriodMonths = 2;
}
