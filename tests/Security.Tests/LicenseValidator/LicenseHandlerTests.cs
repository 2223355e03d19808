using System.Security.Cryptography;
using System.Text;
using cydetra.tools.licensevalidator.Certificate;
using cydetra.tools.licensevalidator.License;
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Logging.Abstractions;
using Newtonsoft.Json;
using Xunit;

namespace Security.Tests.LicenseValidator;

public class LicenseHandlerTests
{
    [Fact]
    public void A_made_up_key_is_refused_against_the_shipped_certificate()
    {
        var handler = new LicenseHandler();
        var madeUp = Convert.ToBase64String(Encoding.UTF8.GetBytes("{\"aud\":1,\"org\":\"Me\"}")) + "." + Convert.ToBase64String(new byte[256]);

        Assert.False(handler.Verify(madeUp));
        Assert.Throws<InvalidLicenseException>(() => handler.Validate(madeUp, LicenseAudience.AdminUI));
    }

    [Fact]
    public void A_signed_licence_is_checked_for_audience_and_expiry()
    {
        using var rsa = RSA.Create(2048);
        var handler = new LicenseHandler(new TestCertificateStore(rsa), new SystemClock(), NullLogger<LicenseHandler>.Instance);
        string Sign(LicenseData data)
        {
            var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(data));
            return Convert.ToBase64String(bytes) + "." + Convert.ToBase64String(rsa.SignData(bytes, HashAlgorithmName.SHA512, RSASignaturePadding.Pkcs1));
        }

        var valid = Sign(new LicenseData { Audience = LicenseAudience.AdminUI, Organisation = "Org", DateIssued = DateTime.UtcNow, ExpiryDate = DateTime.UtcNow.AddDays(1) });
        Assert.Equal("Org", handler.Validate(valid, LicenseAudience.AdminUI).Organisation);
        Assert.Throws<InvalidAudienceLicenseException>(() => handler.Validate(valid, LicenseAudience.SAML));

        var expired = Sign(new LicenseData { Audience = LicenseAudience.AdminUI, Organisation = "Org", DateIssued = DateTime.UtcNow.AddDays(-2), ExpiryDate = DateTime.UtcNow.AddDays(-1) });
        Assert.Throws<LicenseExpiredException>(() => handler.Validate(expired, LicenseAudience.AdminUI));
    }

    private class TestCertificateStore : ICertificateStore
    {
        private readonly RSA key;

        public TestCertificateStore(RSA key) => this.key = key;

        public RSA GetPublicKey()
        {
            var copy = RSA.Create();
            copy.ImportParameters(key.ExportParameters(false));
            return copy;
        }

        public RSA GetPrivateKey() => key;
    }
}
