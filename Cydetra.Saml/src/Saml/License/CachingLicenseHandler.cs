using System.Collections.Concurrent;
using Validator = cydetra.tools.licensevalidator.License;

namespace Cydetra.Saml.License;

/// <summary>
/// Checks licence keys with the licence validator (signature, audience, expiry) and the licensee
/// against the licence's organisation. Only keys that pass are remembered.
/// </summary>
public class CachingLicenseHandler : ILicenseHandler
{
    private readonly Validator.ILicenseHandler handler = new Validator.LicenseHandler();
    private readonly ConcurrentDictionary<(string, string, LicenseAudience), bool> valid = new();

    public void Validate(string licenseKey, string licensee, LicenseAudience audience)
    {
        if (valid.ContainsKey((licenseKey, licensee, audience)))
        {
            return;
        }

        var data = handler.Validate(licenseKey, ToValidatorAudience(audience));
        if (data.Organisation != licensee)
        {
            throw new InvalidLicenseException($"Not licensed to {licensee}");
        }

        valid[(licenseKey, licensee, audience)] = true;
    }

    private static Validator.LicenseAudience ToValidatorAudience(LicenseAudience audience) => audience switch
    {
        LicenseAudience.SAML2P => Validator.LicenseAudience.SAML,
        _ => throw new ArgumentOutOfRangeException(nameof(audience))
    };
}
