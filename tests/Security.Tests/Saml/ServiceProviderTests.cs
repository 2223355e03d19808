using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Linq;
using Cydetra.AspNetCore.Authentication.Saml2p;
using Cydetra.AspNetCore.Authentication.Saml2p.Factories;
using Cydetra.Saml;
using Cydetra.Saml.Configuration;
using Cydetra.Saml.Extensions;
using Cydetra.Saml.Services;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;
using InvalidLicenseException = cydetra.tools.licensevalidator.License.InvalidLicenseException;

namespace Security.Tests.Saml;

public class ServiceProviderTests
{
    [Fact]
    public async Task Metadata_describes_the_service_provider_and_is_signed()
    {
        using var rsa = RSA.Create(2048);
        // The validity runs from a day back to a day ahead, so clock differences around now do not
        // matter.
        var certificate = new CertificateRequest("CN=sp.localhost", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
            .CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(1));
        // Scheme and host of the current request give the base URL that AcsPath is joined to,
        // giving the ACS location checked below.
        var context = new DefaultHttpContext();
        context.Request.Scheme = "https";
        context.Request.Host = new HostString("sp.localhost");
        var options = new SamlSpOptions { EntityId = "https://sp.localhost/saml", AcsPath = "/saml/acs", SigningCertificate = certificate, AuthenticationRequestsSigned = true };

        var descriptor = await new ServiceProviderMetadataGeneratorFactory(new HttpContextAccessor { HttpContext = context }).Create(options).GenerateMetadata();
        var metadata = await new SamlMetadataSerializer().Serialize(descriptor);
        var xml = XElement.Parse(metadata);

        XNamespace md = "urn:oasis:names:tc:SAML:2.0:metadata";
        Assert.Equal("https://sp.localhost/saml", (string)xml.Attribute("entityID"));
        // The generated signature must be the first child of the root element.
        Assert.Equal("Signature", xml.Elements().First().Name.LocalName);
        // The signature must validate against the service provider's own certificate.
        var signature = await new SamlSignatureValidationService(NullLogger<ISamlSignatureValidationService>.Instance)
            .ValidateXmlSignature(metadata.CreateFromString().DocumentElement, new[] { certificate });
        Assert.True(signature.IsValid, signature.ErrorMessage);
        var sp = xml.Element(md + "SPSSODescriptor");
        // Set from AuthenticationRequestsSigned in the options.
        Assert.Equal("true", (string)sp.Attribute("AuthnRequestsSigned"));
        Assert.Equal("https://sp.localhost/saml/acs", (string)sp.Element(md + "AssertionConsumerService").Attribute("Location"));
        Assert.Contains(Convert.ToBase64String(certificate.RawData), sp.Element(md + "KeyDescriptor").Value);
    }

    [Fact]
    public async Task The_handler_refuses_requests_without_a_valid_licence()
    {
        var builder = WebApplication.CreateBuilder();
        builder.WebHost.UseTestServer();
        // Everything except the licence is configured, so the licence is the only reason for a
        // refusal.
        builder.Services.AddAuthentication().AddSaml2p("saml", "SAML", o =>
        {
            o.SignInScheme = "cookie";
            o.Licensee = "Security";
            o.LicenseKey = "not-a-licence";
            o.ServiceProviderOptions = new SpOptions { EntityId = "https://sp.localhost/saml" };
            o.IdentityProviderOptions = new IdpOptions
            {
                EntityId = "https://idp.localhost",
                SingleSignOnEndpoint = new SamlEndpoint("https://idp.localhost/sso", SamlBindingTypes.HttpPost),
                SigningCertificates = { new CertificateRequest("CN=idp", RSA.Create(2048), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1).CreateSelfSigned(DateTimeOffset.UtcNow, DateTimeOffset.UtcNow.AddDays(1)) }
            };
        });
        await using var app = builder.Build();
        app.UseAuthentication();
        await app.StartAsync();

        // TestServer passes the handler's exception through to the client. ThrowsAnyAsync also
        // accepts types derived from InvalidLicenseException.
        await Assert.ThrowsAnyAsync<InvalidLicenseException>(() => app.GetTestClient().GetAsync("/saml"));
    }
}
