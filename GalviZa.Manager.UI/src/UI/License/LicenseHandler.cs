/*
 * Checks license strings made of a base64 data part and a base64 signature part joined by a dot.
 * The signature is RSA SHA-512 with PKCS#1 padding over the decoded data bytes, checked with the
 * public key from the certificate store. The data is UTF-8 JSON mapped onto LicenseData.
 * Validation verifies first, then reads, then applies its rules in order: build date for
 * non-expiring licenses, 60 days for DEMO, audience, and expiry with a two-month grace period for
 * AdminUI. The clock and the build date come from providers passed to the constructor.
 */
using GalviZa.Manager.UI.Certificate;
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace GalviZa.Manager.UI.License;

public class LicenseData
{
    [JsonPropertyName("auth")]
    public string AuthorityURL { get; set; }

    [JsonPropertyName("clients")]
    public int? MaxClients { get; set; }

    [JsonPropertyName("users")]
    public int? MaxUsers { get; set; }

    [JsonPropertyName("exp")]
    public DateTime? ExpiryDate { get; set; }

    [JsonPropertyName("iat")]
    public DateTime DateIssued { get; set; }

    [JsonPropertyName("org")]
    public string Organisation { get; set; }

    [JsonPropertyName("aud")]
    public LicenseAudience Audience { get; set; }

    [JsonPropertyName("type")]
    public LicenseType? LicenseType { get; set; }

    /// <summary>
    /// Not part of the JSON; set during validation when an expired AdminUI license is still inside
    /// its grace period.
    /// </summary>
    [JsonIgnore]
    public bool IsInGracePeriod { get; set; }
}

/// <summary>
/// This class is used to validate the signature for the license object.
/// It is not meant to be instantiated manually, but is instead intended to notify the system whether or not the software being run should be permitted to run.
/// </summary>
internal class LicenseHandler : ILicenseHandler
{
    private readonly ICertificateStore certStore;

    private readonly ISystemClock systemClock;

    private readonly IBuildDateProvider buildDateProvider;

    internal LicenseHandler() : this(new EmbeddedCertificateStore(), new SystemClock(), new AssemblyBuildDateProvider())
    {
    }

    internal LicenseHandler(ICertificateStore certStore, ISystemClock systemClock, IBuildDateProvider buildDateProvider)
    {
        this.certStore = certStore ?? throw new ArgumentNullException(nameof(certStore));
        this.systemClock = systemClock ?? throw new ArgumentNullException(nameof(systemClock));
        this.buildDateProvider = buildDateProvider ?? throw new ArgumentNullException(nameof(buildDateProvider));
    }

    public LicenseData ValidateAdminUI(string license)
    {
        return InternalValidate(license, LicenseAudience.AdminUI);
    }

    public LicenseData Validate(string licence, string licensee, LicenseAudience audience)
    {
        var result = InternalValidate(licence, audience);

        // A license without an organisation is accepted for any licensee; otherwise the names must
        // match ignoring case, and a null licensee fails.
        if (result.Organisation != null && !result.Organisation.Equals(licensee, StringComparison.InvariantCultureIgnoreCase))
        {
            throw new InvalidLicenseException("Not licensed to " + licensee);
        }

        return result;
    }

    private LicenseData InternalValidate(string licence, LicenseAudience audience)
    {
        // The signature is checked before anything is read, so the rules below only run on signed
        // data.
        if (!this.Verify(licence))
        {
            throw new InvalidLicenseException("License Invalid");
        }

        var parsedLicense = this.InternalRead(licence);

        // A license without an expiry date covers only builds stamped within one year of issue.
        // For example, issued on day D, a build stamped exactly D plus one year passes, and one
        // stamped a day later throws, because the test is strictly greater.
        if (parsedLicense.ExpiryDate == null)
        {
            if (!this.buildDateProvider.TryGetBuildDate(out var buildDate))
            {
                throw new MissingBuildDateException();
            }
            if (buildDate > parsedLicense.DateIssued.AddYears(1))
            {
                throw new InvalidLicenseException($"License is not valid for this version of the product, license issued on {parsedLicense.DateIssued}, version built {buildDate} more than 1 year since issue");
            }
        }

        // An organisation of DEMO, in any case, expires 60 days after issue, whatever ExpiryDate
        // says; at exactly 60 days it has already expired.
        if (!string.IsNullOrEmpty(parsedLicense.Organisation) && parsedLicense.Organisation.Equals("DEMO", StringComparison.InvariantCultureIgnoreCase))
        {
            var now = systemClock.UtcNow;
            if (now >= parsedLicense.DateIssued.AddDays(60))
            {
                throw new LicenseExpiredException("Demo license keys expire after 60 days");
            }
        }

        if (audience != parsedLicense.Audience)
        {
            throw new InvalidAudienceLicenseException();
        }

        // The nullable DateTime is converted to DateTimeOffset so it can be compared with the
        // clock's value.
        DateTimeOffset? expires = parsedLicense.ExpiryDate.HasValue ? parsedLicense.ExpiryDate.GetValueOrDefault() : null;

        var utcNow = systemClock.UtcNow;
        // Expiry applies from the exact expiry instant onward.
        if (expires.HasValue && utcNow >= expires.GetValueOrDefault())
        {
            if (parsedLicense.Audience == LicenseAudience.AdminUI)
            {
                // The grace period ends two months after expiry; for example, a license six weeks
                // past expiry is still in grace, while one nine weeks past is not.
                parsedLicense.IsInGracePeriod = parsedLicense.ExpiryDate.Value.AddMonths(2) > systemClock.UtcNow;

                // A Demo license type gets no grace. A missing type counts as the enum's default
                // value.
                if (parsedLicense.LicenseType.GetValueOrDefault() == Manager.UI.License.LicenseType.Demo || !parsedLicense.IsInGracePeriod)
                {
                    throw new LicenseExpiredException();
                }
            }
            else
            {
                // Audiences other than AdminUI get no grace period.
                throw new LicenseExpiredException();
            }
        }

        return parsedLicense;
    }

    public bool Verify(string license)
    {
        if (license == null) throw new ArgumentNullException(nameof(license));

        // Null throws above, but every other failure inside, including bad base64, a missing key
        // or a key error, returns false instead of throwing.
        try
        {
            using var publicKey = certStore.GetPublicKey();
            byte[] data = this.GetData(license);
            var signature = this.GetSignature(license);

            return publicKey.VerifyData(data, signature, HashAlgorithmName.SHA512, RSASignaturePadding.Pkcs1);
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Swallows every exception, including the null-license one from InternalRead, and returns
    /// null.
    /// </summary>
    public LicenseData Read(string license)
    {
        try
        {
            return InternalRead(license);
        }
        catch (Exception)
        {
            return null;
        }
    }

    public LicenseData InternalRead(string license)
    {
        if (license == null) throw new ArgumentNullException(nameof(license));

        try
        {
            // Only the data part is decoded, and the signature is not checked here;
            // InternalValidate calls Verify before this.
            return JsonSerializer.Deserialize<LicenseData>(Encoding.UTF8.GetString(this.GetData(license)));
        }
        catch (Exception e)
        {
            throw new FailedToDeserializeLicenseException(e);
        }
    }

    /// <summary>
    /// With more than one dot, the parts in the middle are ignored; with no dot, data and signature
    /// are both the whole string.
    /// </summary>
    private byte[] GetSignature(string license) => Convert.FromBase64String(license.Split('.').Last());

    private byte[] GetData(string license) => Convert.FromBase64String(license.Split('.').First());
}
