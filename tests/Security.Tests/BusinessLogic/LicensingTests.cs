using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using GalviZa.Manager.BusinessLogic.Features.StarterMode;
using GalviZa.Manager.BusinessLogic.License;
using GalviZa.Manager.BusinessLogic.Logic.Licensing;
using Cydetra.CustomIdentity.Interfaces;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace Security.Tests.BusinessLogic;

public class LicensingTests
{
    [Fact]
    public void A_licence_key_not_signed_for_the_embedded_certificate_is_refused_at_once()
    {
        // A well-formed AdminUI licence, signed with a key of our own (the certificate's private key
        // does not exist).
        using var rsa = RSA.Create(2048);
        // The expiry lies far ahead, so only the signature can be the reason for refusal.
        var data = Encoding.UTF8.GetBytes("{\"aud\":1,\"type\":1,\"iat\":\"2026-01-01T00:00:00Z\",\"exp\":\"2099-01-01T00:00:00Z\"}");
        // The key is base64 payload, a dot, then a base64 SHA-512 PKCS#1 signature over the same
        // payload bytes.
        var key = Convert.ToBase64String(data) + "." + Convert.ToBase64String(rsa.SignData(data, HashAlgorithmName.SHA512, RSASignaturePadding.Pkcs1));
        // The consent store proxy throws on any call, so the refusal must come without touching
        // it.
        var validator = new AdminUiLicenseValidator(DispatchProxy.Create<IStarterModeConsentStore, UsersTests.Unused>());

        // Thrown before a task is returned, as the -validatelicense runners call it without awaiting.
        Exception Refusal(string licenseKey)
        {
            // The returned task is discarded. A faulted task instead of a thrown exception gives
            // null, and the assertion fails.
            try { _ = validator.VerifyLicenseKey(licenseKey); return null; }
            catch (Exception e) { return e; }
        }

        Assert.IsType<InvalidLicenseException>(Refusal(key));
        // An empty key is also refused synchronously.
        Assert.IsType<InvalidLicenseException>(Refusal(""));
    }

    [Fact]
    public void Without_a_licence_key_no_edition_is_licensed()
    {
        var licence = new LicenseValidationService(new AdminUiLicenseValidator(Defaults.Of<IStarterModeConsentStore>()),
            ClientServiceTests.Configuration(), Defaults.Of<ISSOStoreFactory>(), Defaults.Of<IClientQuotaService>(),
            new MemoryCache(new MemoryCacheOptions()), NullLogger<LicenseValidationService>.Instance);

        Assert.False(licence.IsUnEditionLicensed(true));
        Assert.False(licence.IsProLicensed(true));
        Assert.False(licence.IsEnterpriseLicensed());
    }
}
