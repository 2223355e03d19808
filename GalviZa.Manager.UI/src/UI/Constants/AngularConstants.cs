/*
 * Maps an identity platform to the npm start script name; any value other than OpenIddict,
 * including undefined enum values, gets the Duende script.
 */
using GalviZa.Manager.BusinessLogic.Configuration;

namespace GalviZa.Manager.UI.Constants
{
    public static class AngularConstants
    {
        private const string AngularNpmStartDuende = "start-identity-server";
        private const string AngularNpmStartOpenIddict = "start-openiddict";

        public static string GetNpmStart(SupportedIdentityPlatforms platforms)
        {
            return platforms switch
            {
                SupportedIdentityPlatforms.Duende => AngularNpmStartDuende,
                SupportedIdentityPlatforms.OpenIddict => AngularNpmStartOpenIddict,
                _ => AngularNpmStartDuende
            };
        }
    }
}
