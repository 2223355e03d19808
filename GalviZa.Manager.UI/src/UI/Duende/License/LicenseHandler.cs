/*
 * Checks signed license strings of the form "payload.signature", with both parts in Base64, where
 * the signature is RSA over the raw payload bytes and the payload is UTF-8 JSON. Validation first
 * verifies the signature, then deserializes the payload, then applies build-date, demo, audience
 * and expiry rules in that order, throwing at the first failure. The clock and the build date come
 * from injected providers, so the time rules can be driven from outside.
 */
using GalviZa.Manager.UI.Duende.Certificate;
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace GalviZa.Manager.UI.Duende.License
{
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
            return this.InternalValidate(license, LicenseAudience.AdminUI);
        }

        public LicenseData Validate(string licence, string licensee, LicenseAudience audience)
        {
            var license = this.InternalValidate(licence, audience);
            // A license with no organisation matches any licensee; otherwise the comparison
            // ignores case, and a null licensee fails.
            if (license.Organisation != null && !license.Organisation.Equals(licensee, StringComparison.InvariantCultureIgnoreCase))
            {
                throw new InvalidLicenseException("Not licensed to " + licensee);
            }

            return license;
        }

        private LicenseData InternalValidate(string licence, LicenseAudience audience)
        {
            if (!this.Verify(licence))
            {
                throw new InvalidLicenseException("License Invalid");
            }
            var data = this.InternalRead(licence);
            if (data is null)
            {
                throw new InvalidLicenseException("Failed to read license data");
            }
            // A license without an expiry date is tied to the product version instead: a build one
            // year and one day after issue is rejected, and if no build date can be obtained the
            // license is rejected outright.
            if (data.ExpiryDate == null)
            {
                if (buildDateProvider.TryGetBuildDate(out var buildTime))
                {
                    if (buildTime > data.DateIssued.AddYears(1))
                    {
                        throw new InvalidLicenseException($"License is not valid for this version of the product, license issued on {data.DateIssued}, version built {buildTime} more than 1 year since issue");
                    }
                }
                else
                {
                    throw new MissingBuildDateException();
                }
            }
            // Demo-named organisations expire 60 days after issue whatever their expiry date, and
            // this rule runs before the audience check.
            if (!string.IsNullOrEmpty(data.Organisation) &&
                (data.Organisation?.Equals("DEMO", StringComparison.InvariantCultureIgnoreCase) ?? false) &&
                systemClock.UtcNow >= data.DateIssued.AddDays(60))
            {
                throw new LicenseExpiredException("Demo license keys expire after 60 days");
            }

            if (audience != data.Audience)
            {
                throw new InvalidAudienceLicenseException();
            }
            // With a null expiry the lifted comparison is false, so licenses without an expiry
            // date skip this block.
            if (systemClock.UtcNow >= data.ExpiryDate)
            {
                if (data.Audience == LicenseAudience.AdminUI)
                {
                    // Admin UI licenses get two calendar months of grace: six weeks past expiry
                    // returns the data flagged as in grace, and three months past expiry throws.
                    // Demo-type licenses get no grace.
                    data.IsInGracePeriod = data.ExpiryDate.Value.AddMonths(2) > systemClock.UtcNow;
                    if (data.LicenseType == LicenseType.Demo || !data.IsInGracePeriod)
                    {
                        throw new LicenseExpiredException();
                    }
                }
                else
                {
                    throw new LicenseExpiredException();
                }
            }
            return data;
        }

        public bool Verify(string license)
        {
            if (license is null)
            {
                throw new ArgumentNullException(nameof(license));
            }

            // Any failure, including bad Base64 or a key problem, yields false rather than an
            // exception; only a null license throws.
            try
            {
                using var key = this.certStore.GetPublicKey();
                var data = this.GetData(license);
                var signature = this.GetSignature(license);

                return key.VerifyData(data, signature, HashAlgorithmName.SHA512, RSASignaturePadding.Pkcs1);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns null instead of throwing on any read failure, and performs no signature check.
        /// </summary>
        public LicenseData Read(string license)
        {
            try
            {
                return this.InternalRead(license);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public LicenseData InternalRead(string license)
        {
            if (license is null)
            {
                throw new ArgumentNullException(nameof(license));
            }

            try
            {
                var json = Encoding.UTF8.GetString(this.GetData(license));
                return JsonSerializer.Deserialize<LicenseData>(json);
            }
            catch (Exception ex)
            {
                throw new FailedToDeserializeLicenseException(ex);
            }
        }

        /// <summary>
        /// Split keeps only the first and last dot-separated parts, so with no dot both payload and
        /// signature are the whole string, and any middle parts are ignored.
        /// </summary>
        private byte[] GetSignature(string license)
        {
            return Convert.FromBase64String(license.Split('.').Last());
        }

        private byte[] GetData(string license)
        {
            return Convert.FromBase64String(license.Split('.').First());
        }
    }
}
