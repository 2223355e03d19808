/*
 * Lists the areas a license can target; None is zero, so it is the enum's default.
 */
namespace Cydetra.DynamicAuthenticationProviders.License;

public enum LicenseAudience
{
	None,
	AdminUI,
	SAML2P,
	WSFED,
	DynamicAuth,
	KeyManagement,
	FIDO,
	Enforcer,
	SCIM,
	RiskBasedAuthentication,
	KeyRotation,
	Bundle
}
