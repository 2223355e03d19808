/*
 * Kinds of license; None is zero, so it is the enum's default.
 */
namespace Cydetra.DynamicAuthenticationProviders.License;

public enum LicenseType
{
	None,
	Production,
	NonProduction,
	Demo
}
