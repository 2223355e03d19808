/*
 * Checks license strings against an RSA public key taken from a certificate store and turns them
 * into LicenseData. Validate runs three steps in order: it verifies the SHA-512 PKCS#1 signature,
 * parses the payload, and then checks audience and expiry against an injectable clock. The
 * overload that takes a licensee and a build date also checks the organisation, and requires the
 * build to fall within one year of issue. Two formats are accepted. A string with a dot is
 * "data.signature", with both halves in Base64. A string without one is a single Base64 blob whose
 * UTF-8 text is pipe-separated, with the signature last.
 */
using System;
using System.Linq;
using IdentityServer4.Saml.Certificate;
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Newtonsoft.Json;

namespace IdentityServer4.Saml.License
{
    public class LicenseHandler : ILicenseHandler
    {
        private readonly ICertificateStore certStore;
        private readonly ISystemClock systemClock;
        private readonly ILogger<LicenseHandler> logger;

        /// <summary>
        /// Wires up the embedded certificate, the real system clock and a logger that discards
        /// everything.
        /// </summary>
        public LicenseHandler() : this(new EmbeddedCertificateStore(), new SystemClock(), new NullLogger<LicenseHandler>())
        {
        }

        public LicenseHandler(ICertificateStore certStore, ISystemClock systemClock, ILogger<LicenseHandler> logger)
        {
            this.certStore = certStore ?? throw new ArgumentNullException(nameof(certStore));
            this.systemClock = systemClock ?? throw new ArgumentNullException(nameof(systemClock));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public LicenseData Validate(string licence, LicenseAudience audience)
        {
            // Verify returns false rather than throwing on bad Base64 or a bad signature, so both
            // cases end here as InvalidLicenseException.
            if (!Verify(licence))
            {
                throw new InvalidLicenseException("License Invalid");
            }

            var license = Read(licence);
            if (audience != license.Audience)
            {
                throw new InvalidAudienceLicenseException();
            }

            var now = systemClock.UtcNow;
            // Expiry is exclusive: a license whose ExpiryDate equals the current UTC instant is
            // already expired.
            if (now >= license.ExpiryDate)
            {
                throw new LicenseExpiredException();
            }

            return license;
        }

        public LicenseData Validate(string license, string licensee, LicenseAudience audience, DateTime buildDate)
        {
            var data = Validate(license, audience);

            // Example: for a license issued on day D, a build stamped exactly D plus one year
            // passes, and one tick later fails.
            if (buildDate > data.DateIssued.AddYears(1))
            {
                throw new InvalidLicenseException(
                    $"License is not valid for this version of the product, license issued on {data.DateIssued}, version built {buildDate} more than 1 year since issue ");
            }

            // The organisation must equal the licensee exactly; string inequality here is ordinal
            // and case-sensitive.
            if (licensee != data.Organisation)
            {
                throw new InvalidLicenseException($"Not licensed to {licensee}");
            }

            return data;
        }

        public bool Verify(string license)
        {
            if (license == null)
            {
                throw new ArgumentNullException(nameof(license));
            }

            // Any exception raised while getting the key, decoding Base64 or verifying is caught
            // and logged, and the method reports false.
            try
            {
                using var publicKey = certStore.GetPublicKey();
                byte[] data;
                byte[] signature;
                
                if (IsLegacyLicense(license))
                {
                    data= GetLegacyData(license);
                    signature = GetLegacySignature(license);
                }
                else
                {
                    data= GetData(license);
                    signature = GetSignature(license);
                }

                // The signature is checked over the decoded payload bytes. For legacy licenses,
                // those bytes are the ones rebuilt by GetLegacyData.
                return publicKey.VerifyData(data, signature, System.Security.Cryptography.HashAlgorithmName.SHA512, System.Security.Cryptography.RSASignaturePadding.Pkcs1);
            }
            catch
            {
                logger.LogError("Error Validating License");
                return false;
            }
        }

        public LicenseData Read(string license)
        {
            if (license == null)
            {
                throw new ArgumentNullException(nameof(license));
            }

            try
            {
                // Every exception is swallowed and null is returned, so callers of Read must
                // handle a null result.
                if (IsLegacyLicense(license))
                {
                    return ReadLegacyLicense(license);
                }

                return ReadLicense(license);
            }
            catch
            {
                logger.LogError("Error Reading License");
                return null;
            }
        }

        private LicenseData ReadLicense(string license)
        {

            // In the dotted format, the first segment is Base64 of UTF-8 JSON, which is
            // deserialised directly into LicenseData.
            return JsonConvert.DeserializeObject<LicenseData>(
                System.Text.Encoding.UTF8.GetString(
                    GetData(license)
                )
            );
        }

        private LicenseData ReadLegacyLicense(string license)
        {
            // Legacy fields by position: 0 is the authority URL, 1 is max clients, 2 is max users
            // and 3 is the expiry as dd/MM/yyyy. If fields are missing, the indexing throws, and
            // Read catches it.
            var parts = System.Text.Encoding.UTF8.GetString(
                GetLegacyData(license)
            ).Split('|').ToList();

            // Legacy payloads carry no issue date or organisation, so fixed values fill them in,
            // and the type is always Production.
            var data = new LicenseData
            {
                DateIssued = DateTime.Parse("01/03/2018"),
                Organisation = "Legacy",
                LicenseType = LicenseType.Production
            };

            if (string.IsNullOrEmpty(parts[0]))
            {
                data.AuthorityURL = null;
            }
            else
            {
                data.AuthorityURL = parts[0];
            }

            data.ExpiryDate =  DateTime.ParseExact(parts[3], "dd/MM/yyyy",
                new System.Globalization.CultureInfo("en-GB"));

            if (string.IsNullOrEmpty(parts[1]))
            {
                data.MaxClients = null;
            }
            else
            {
                data.MaxClients = Convert.ToInt32(parts[1]);
            }

            if (string.IsNullOrEmpty(parts[2]))
            {
                data.MaxUsers = null;
            }
            else
            {
                data.MaxUsers = Convert.ToInt32(parts[2]);
            }

            // A non-empty authority that is not an absolute URI, such as a bare host name with no
            // scheme, gives SAML2P. An empty authority or a valid absolute URI gives AdminUI.
            if (data.AuthorityURL!=null && !Uri.TryCreate(data.AuthorityURL, UriKind.Absolute, out var uri))
            {
                data.Audience = LicenseAudience.SAML2P;
            }
            else
            {
                data.Audience = LicenseAudience.AdminUI;
            }

            return data;
        }

        private byte[] GetSignature(string license)
        {
            // The last dot-separated segment is the signature. With more than two segments, the
            // middle ones are ignored here and in GetData.
            return Convert.FromBase64String(license.Split('.').Last());
        }

        private byte[] GetLegacySignature(string license)
        {
            // The legacy signature is Base64 text stored as the final pipe field inside the outer
            // Base64 blob, so it is decoded twice.
            var base64 = System.Text.Encoding.UTF8.GetString(
                    Convert.FromBase64String(
					   license
					)
                ).Split('|')
                .ToList()
                .Last();
            return Convert.FromBase64String(base64);
        }

        private byte[] GetData(string license)
        {
            return Convert.FromBase64String(license.Split('.').First());
        }

        private byte[] GetLegacyData(string license)
        {
            // The outer blob is decoded and split on pipes; index 4 holds the signature. The split
            // throws if there are fewer than five fields.
            var parts = System.Text.Encoding.UTF8.GetString(
                    Convert.FromBase64String(
					   license
					)
                ).Split("|")
                .ToList();
            //remove the signature
            parts.RemoveAt(4);

            // The four data fields are rejoined with a trailing pipe; for example, fields a, b, c
            // and d become "a|b|c|d|". Any fields after the signature are dropped.
            var data = string.Join("|",parts[0], parts[1], parts[2], parts[3] + "|");
            return System.Text.Encoding.UTF8.GetBytes(data);
        }

        private bool IsLegacyLicense(string license)
        {
            // The format is chosen only by the presence of a dot, a character that standard Base64
            // never produces.
            return !license.Contains(".");
        }
    }
}
