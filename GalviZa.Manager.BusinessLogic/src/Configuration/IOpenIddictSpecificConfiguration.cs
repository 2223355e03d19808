/*
 * Holds OpenIddict options: a nullable connection string, plus arrays of supported languages,
 * custom access policies and custom grant types.
 */
using System.Globalization;

namespace GalviZa.Manager.BusinessLogic.Configuration;

public interface IOpenIddictSpecificConfiguration
{
    string? OpenIddictConnectionString { get; }
    CultureInfo[] SupportedLanguages { get; }
    AccessPolicyOption[] CustomAccessPolicies { get; }
    string[] CustomGrantTypes { get; }
}
