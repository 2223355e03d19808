/*
 * Maps an optional identity platform value to a product site domain and a sales email, and each
 * nested class holds one string per platform. Each lookup is a switch expression in which one
 * platform gets the second entry. A null platform, and any value without its own arm, returns the
 * first entry of the nested class, which makes that entry the default.
 */
using GalviZa.Manager.BusinessLogic.Configuration;

namespace GalviZa.Manager.BusinessLogic.Constants;

public static class ContactAdminUI
{
    public static class Domain
    {
        public const string Duende = "productsite";
        public const string OpenIddict = "componentsite";
    }

    public static class SalesEmail
    {
        public const string Duende = "sales@productsite.example";
        public const string OpenIddict = "sales@componentsite.example";
    }

    public static class SupportEmail
    {
        public const string Duende = "support@productsite.example";
        public const string OpenIddict = "support@componentsite.example";
    }

    public static string GetProductsDomain(SupportedIdentityPlatforms? platform)
    {
        // This early return gives the same result the discard arm would, because a discard pattern
        // also matches null.
        if (platform is null) return Domain.Duende;

        return platform switch
        {
            SupportedIdentityPlatforms.Duende => Domain.Duende,
            SupportedIdentityPlatforms.OpenIddict => Domain.OpenIddict,
            _ => Domain.Duende
        };
    }

    public static string GetSalesEmail(SupportedIdentityPlatforms? platform)
    {
        if (platform is null) return SalesEmail.Duende;

        return platform switch
        {
            SupportedIdentityPlatforms.Duende => SalesEmail.Duende,
            SupportedIdentityPlatforms.OpenIddict => SalesEmail.OpenIddict,
            _ => SalesEmail.Duende
        };
    }
}
