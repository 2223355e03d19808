/*
 * Maps a supported identity platform to its documentation link and support address, and combines
 * the two into a help message for error text.
 */
using GalviZa.Manager.BusinessLogic.Configuration;

namespace GalviZa.Manager.BusinessLogic.Extensions;

public static class SupportedIdentityPlatformExtensions
{
	public static string GetDocsLink(this SupportedIdentityPlatforms platform) => platform switch
	{
		SupportedIdentityPlatforms.Duende => "https://docs.product-one.example/adminui",
		SupportedIdentityPlatforms.OpenIddict => "https://docs.product-two.example/adminui",
		_ => "https://docs.product-two.example/adminui"
	};

	public static string GetSupportEmail(this SupportedIdentityPlatforms platform) => platform switch
	{
		SupportedIdentityPlatforms.Duende => "support@product-one.example",
		SupportedIdentityPlatforms.OpenIddict => "support@product-two.example",
		_ => "support@product-one.example"
	};

	public static string DocumentationHelpMessage(this SupportedIdentityPlatforms identityPlatform, string docsPath)
	{
		var docsLink = identityPlatform.GetDocsLink(); 

		// docsPath is appended directly after the link with no separator, so it should carry its
		// own leading slash.
		return $"The following documentation may help you rectify this issue, {docsLink}{docsPath}. " +
			$"If you continue to face issues, please reach out to us at {identityPlatform.GetSupportEmail()} for help.";
	}
}
