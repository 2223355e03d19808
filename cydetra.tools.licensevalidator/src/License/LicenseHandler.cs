/*
 * Checks RSA-signed license strings and turns them into LicenseData. A license containing a dot is
 * base64 JSON followed by a base64 signature. A license without a dot is one base64 string of
 * pipe-separated fields that ends in the signature. Validate runs Verify, then Read, then the
 * audience and expiry checks against the injected clock. The four-argument overload adds
 * build-date and licensee checks on top of that.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Newtonsoft.Json;
using cydetra.tools.licensevalidator.Certificate;

namespace cydetra.tools.licensevalidator.License
{
    public class LicenseHandler : ILicenseHandler
    {
        private readonly ICertificateStore certStore;
        private readonly ISystemClock systemClock;
        private readonly ILogger<LicenseHandler> logger;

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
            // The signature is checked before anything is parsed, so a tampered payload is
            // rejected and never read.
            if (!Verify(licence))
            {
                throw new InvalidLicenseException("License Invalid");
            }

            LicenseData licenseData = Read(licence);

            // Audience is checked before expiry, so an expired license for the wrong audience
            // reports the audience error.
            if ( audience != licenseData.Audience)
            {
                throw new InvalidAudienceLicenseException();
            }

            var now = systemClock.UtcNow;
            // A license counts as expired from its expiry instant onward; when ExpiryDate is null
            // the comparison is false and the license passes.
            if (now >= licenseData.ExpiryDate)
            {
                throw new LicenseExpiredException();
            }

            return licenseData;
        }

        public LicenseData Validate(string license, string licensee, LicenseAudience audience, DateTime buildDate)
        {
            var data = Validate(license, audience);
          
            // The test is strictly greater, so a build exactly one year after DateIssued still
            // passes. Every legacy license shares the fixed issue date from LicenseConstants.
            if (buildDate > data.DateIssued.AddYears(1))
            {
                throw new InvalidLicenseException(string.Format("License is not valid for this version of the product, license issued on {0}, version built {1} more than 1 year since issue ", data.DateIssued, buildDate));
            }
            // Exact, case-sensitive comparison; legacy licenses always carry the organisation from
            // LicenseConstants.
            if (licensee != data.Organisation)
            {
                throw new InvalidLicenseException("Not licensed to " + licensee);
            }

            return data;
        }

        /*
        * Checks for a valid licence
        */
        public bool Verify(string license)
        {
            if (license == null) throw new ArgumentNullException(nameof(license));

            try
            {
                using (var key = certStore.GetPublicKey())
                {
                    byte[]  data, sig;

                    if (IsLegacyLicense(license))
                    {
                        data = GetLegacyData(license);
                        sig = GetLegacySignature(license);
                    }
                    else
                    {
                        data = GetData(license);
                        sig = GetSignature(license);
                    }
                    // PKCS#1 v1.5 signature over a SHA-512 hash of the decoded payload bytes.
                    return key.VerifyData(data, sig, HashAlgorithmName.SHA512, RSASignaturePadding.Pkcs1);
                }
            }
            catch
            {       
                // Any failure is logged and reported as false rather than thrown, such as bad
                // base64, too few legacy fields or a key error. Only a null license throws.
                logger.LogError("Error Validating License");
                return false;
            }
        }

        public LicenseData Read(string license)
        {
            if (license == null) throw new ArgumentNullException(nameof(license));

            try
            {
                // Returns null on any decode or parse error. The signature is not checked here.
                if (IsLegacyLicense(license)) return ReadLegacyLicense(license);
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
            return JsonConvert.DeserializeObject<LicenseData>(Encoding.UTF8.GetString(GetData(license)));
        }

        private LicenseData ReadLegacyLicense(string license)
        {
            // Fields by index: 0 authority, 1 max clients, 2 max users, 3 expiry as dd/MM/yyyy,
            // and 4 the signature, which is unused here.
            var data = Encoding.UTF8.GetString(GetLegacyData(license)).Split('|').ToList();
            // DateIssued parses the constant with the current culture, unlike the fixed en-GB
            // expiry below.
            var sentence = new LicenseData
            {
                DateIssued = DateTime.Parse(LicenseConstants.LegacyIssueDate),
                Organisation = LicenseConstants.LegacyOrganization,
                LicenseType = LicenseType.Production,
            };

            if (string.IsNullOrEmpty(data[0])) sentence.AuthorityURL = null; else // take an empty string and made null
                sentence.AuthorityURL = data[0]; // take a value and don't convert it
            sentence.ExpiryDate = DateTime.ParseExact(data[3], "dd/MM/yyyy", new System.Globalization.CultureInfo("en-GB"));
            if (string.IsNullOrEmpty(data[1])) sentence.MaxClients = null; else // take an empty string and made null
                sentence.MaxClients = Convert.ToInt32(data[1]); // take a value and conver to int
            if (string.IsNullOrEmpty(data[2])) sentence.MaxUsers = null; else // take an empty string and made null
                sentence.MaxUsers = Convert.ToInt32(data[2]); // take a value and conver to int
            // A non-empty authority that is not an absolute URI gives SAML; an absolute URI or no
            // authority gives AdminUI.
            if (sentence.AuthorityURL != null && !Uri.TryCreate(sentence.AuthorityURL, UriKind.Absolute, out Uri result)) sentence.Audience = LicenseAudience.SAML; else sentence.Audience = LicenseAudience.AdminUI;
            return sentence;
        }

        private byte[] GetSignature(string license)
        {
            return Convert.FromBase64String(license.Split('.').Last());
        }

        private byte[] GetLegacySignature(string license)
        {
            // Decoded twice: the whole string from base64 to pipe-separated text, then its last
            // field from base64 to signature bytes.
            var entire = Encoding.UTF8.GetString(Convert.FromBase64String(license));
            var split = entire.Split('|').Last();
            return Convert.FromBase64String(split);
        }

        private byte[] GetData(string license)
        {
            return Convert.FromBase64String(license.Split('.').First());
        }

        private byte[] GetLegacyData(string license)
        {
            var entire = Encoding.UTF8.GetString(Convert.FromBase64String(license));
            var split = entire.Split('|').ToList();
            // Rebuilds the signed text from fields 0 to 3 plus a trailing pipe, dropping the
            // signature. For example, the text A|5||D|S gives the signed bytes A|5||D|. Fewer than
            // five fields throws here.
            split.RemoveAt(4);
            var data = string.Join("|", new string[] { split[0], split[1], split[2], split[3] + "|" });
            return Encoding.UTF8.GetBytes(data);
        }

        private bool IsLegacyLicense(string license)
        {
            // Base64 text never contains a dot, so a legacy license has none while the dotted
            // format has at least one.
            return !license.Contains(".");
        }
    }
}
