using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using GalviZa.Manager.BusinessLogic.Certificate;

namespace GalviZa.Manager.BusinessLogic.License;

/// <summary>
/// Checks a "base64data.base64signature" licence against the embedded RSA key, then applies
/// audience and date rules.
/// </summary>
internal class LicenseHandler : ILicenseHandler
{
    private readonly ICertificateStore certStore;
    private readonly ISystemClock systemClock;
    private readonly IBuildDateProvider buildDateProvider;

    internal LicenseHandler()
        : this(new EmbeddedCertificateStore(), new SystemClock(), new AssemblyBuildDateProvider())
    {
    }

    internal LicenseHandler(ICertificateStore certStore, ISystemClock systemClock, IBuildDateProvider buildDateProvider)
    {
        this.certStore = certStore ?? throw new ArgumentNullException(nameof(certStore));
        this.systemClock = systemClock ?? throw new ArgumentNullException(nameof(systemClock));
        this.buildDateProvider = buildDateProvider ?? throw new ArgumentNullException(nameof(buildDateProvider));
    }

    /// <summary>
    /// Validate the license key.
    ///
    /// LicenseData.Organisation is ignored.
    /// </summary>
    public LicenseData ValidateAdminUI(string license)
    {
        return InternalValidate(license, LicenseAudience.AdminUI);
    }

    /// <summary>
    /// Validate the license key.
    ///
    /// LicenseData.Organisation must be verifyied against actual organisation name of agent.
    /// </summary>
    public LicenseData Validate(string licence, string licensee, LicenseAudience audience)
    {
        var result = InternalValidate(licence, audience);

        // A licence with no organisation is accepted for any licensee; the comparison ignores
        // case.
        if (result.Organisation != null &&
            !result.Organisation.Equals(licensee, StringComparison.InvariantCultureIgnoreCase))
        {
            throw new InvalidLicenseException($"Not licensed to {licensee}");
        }

        return result;
    }

    private LicenseData InternalValidate(string licence, LicenseAudience audience)
    {
        // The signature is checked before the payload is parsed, so unsigned content is never
        // trusted.
        if (!Verify(licence)) throw new InvalidLicenseException($"License Invalid");

        var license = InternalRead(licence);

        // The JSON literal null deserializes to a null object rather than throwing.
        if (license is null) throw new InvalidLicenseException($"Failed to read license data");

        if (license.ExpiryDate is null)
        {
            // a perpetual license is only valid for builds within 12 months of its issue date

            if (!buildDateProvider.TryGetBuildDate(out DateTime buildDate))
            {
                throw new MissingBuildDateException();
            }

            // For example, issued 1 Mar 2024: a build stamped 2 Mar 2025 is rejected, while 1 Mar
            // 2025 passes.
            if (buildDate > license.DateIssued.AddYears(1))
            {
                throw new InvalidLicenseException($"License is not valid for this version of the product, license issued on {license.DateIssued}, version built {buildDate} more than 1 year since issue");
            }
        }

        if (!string.IsNullOrEmpty(license.Organisation))
        {
            // Only an organisation of "DEMO", in any case, gets the 60-day limit from the issue
            // date, even when no expiry date is set.
            if (license.Organisation?.Equals("DEMO", StringComparison.InvariantCultureIgnoreCase) ?? false)
            {
                // pro-rata the expiry date to 60 days just for Demo license as cant be sure the customer has the latest build
                if (systemClock.UtcNow >= license.DateIssued.AddDays(60))
                {
                    throw new LicenseExpiredException("Demo license keys expire after 60 days");
                }
            }
        }

        // Runs after the build and Demo checks, so those errors take precedence over an audience
        // mismatch.
        if (audience != license.Audience) throw new InvalidAudienceLicenseException();

        DateTimeOffset? expiryDate =
            license.ExpiryDate != null ? new DateTimeOffset((DateTime)license.ExpiryDate) : null;

        if (expiryDate != null && systemClock.UtcNow >= expiryDate)
        {
            // Only AdminUI licences get the two-month grace period after expiry; all other
            // audiences fail at once.
            if (license.Audience == LicenseAudience.AdminUI)
            {
                // we only allow demo licenses and the grace period for these licenses
                license.IsInGracePeriod = license.ExpiryDate.Value.AddMonths(2) > systemClock.UtcNow;

                // A null type counts as the enum default; Demo licences never get the grace
                // period.
                if (license.LicenseType.GetValueOrDefault() == LicenseType.Demo || !license.IsInGracePeriod)
                {
                    throw new LicenseExpiredException();
                }
            }
            else
            {
                throw new LicenseExpiredException();
            }
        }

        return license;
    }

    /// <summary>
    /// Verifies whether the license was approved and not invalid in any way.
    /// </summary>
    /// <param name="license">License to verify</param>
    public bool Verify(string license)
    {
        // A null licence throws; any other failure, such as bad base64 or a bad key, returns
        // false.
        if (license == null) throw new ArgumentNullException(nameof(license));

        try
        {
            using var publicKey = certStore.GetPublicKey();

            var data = GetData(license);
            var signature = GetSignature(license);
                
            // Requires an RSA PKCS#1 v1.5 signature over the raw decoded data bytes using SHA-512.
            return publicKey.VerifyData(data, signature, HashAlgorithmName.SHA512, RSASignaturePadding.Pkcs1);
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Verifies the license and reads the data it provides. Method does not check the validity of the license - Due to technical it reads the data (with valid format, but nonexistent)
    /// </summary>
    /// <param name="license">License to read</param>
    public LicenseData Read(string license)
    {
        try
        {
            return InternalRead(license);
        }
        catch (Exception)
        {
            return default;
        }
    }

    /// <summary>
    /// Public but not part of verification: it parses the data section only.
    /// </summary>
    public LicenseData InternalRead(string license)
    {
        if (license == null) throw new ArgumentNullException(nameof(license));

        try
        {
            return JsonSerializer.Deserialize<LicenseData>(Encoding.UTF8.GetString(GetData(license)));
        }
        catch (Exception e)
        {
            throw new FailedToDeserializeLicenseException(e);
        }
    }

    private byte[] GetSignature(string license)
    {
        // Takes the part after the last dot; a string with no dot yields the same text for data
        // and signature.
        return Convert.FromBase64String(license.Split('.')
            .Last());
    }

    private byte[] GetData(string license)
    {
        return Convert.FromBase64String(license.Split('.')
            .First());
    }
}
