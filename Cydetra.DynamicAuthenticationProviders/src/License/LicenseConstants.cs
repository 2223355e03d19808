/*
 * Shared license constants: a legacy issue date, a legacy organization name, and a grace period
 * counted in months.
 */
namespace Cydetra.DynamicAuthenticationProviders.License;

static class LicenseConstants
{
	public const string LegacyIssueDate = "01/03/2018";
	public const string LegacyOrganization = "Legacy";
	public const int GracePeriodMonths = 2;
}
