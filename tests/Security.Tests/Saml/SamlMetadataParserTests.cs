using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;
using Cydetra.AspNetCore.Authentication.Saml2p;
using Cydetra.Saml.Parsers;
using Cydetra.Saml.Services;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace Security.Tests.Saml;

public class SamlMetadataParserTests
{
    private static readonly X509Certificate2 Certificate = CreateCertificate();

    private static readonly string Metadata = $"""
        <md:EntityDescriptor xmlns:md="urn:oasis:names:tc:SAML:2.0:metadata" xmlns:ds="http://www.w3.org/2000/09/xmldsig#" entityID="https://idp.localhost/saml" ID="_metadata">
          <md:IDPSSODescriptor protocolSupportEnumeration="urn:oasis:names:tc:SAML:2.0:protocol">
            <md:KeyDescriptor use="signing"><ds:KeyInfo><ds:X509Data><ds:X509Certificate>{Convert.ToBase64String(Certificate.RawData)}</ds:X509Certificate></ds:X509Data></ds:KeyInfo></md:KeyDescriptor>
            <md:SingleSignOnService Binding="urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Redirect" Location="https://idp.localhost/saml/sso/redirect" />
            <md:SingleSignOnService Binding="urn:oasis:names:tc:SAML:2.0:bindings:HTTP-POST" Location="https://idp.localhost/saml/sso" />
          </md:IDPSSODescriptor>
        </md:EntityDescriptor>
        """;

    private static SamlMetadataParser CreateParser() =>
        new(new SamlMetadataSignatureValidator(new SamlSignatureValidationService(NullLogger<ISamlSignatureValidationService>.Instance), NullLogger<SamlMetadataSignatureValidator>.Instance));

    [Fact]
    public async Task Reads_entity_id_sso_endpoint_and_signing_certificate()
    {
        var options = await CreateParser().Parse(Metadata, requireValidMetadataSignature: false);

        Assert.Equal("https://idp.localhost/saml", options.EntityId);
        Assert.Equal("https://idp.localhost/saml/sso", options.SingleSignOnEndpoint.Endpoint.OriginalString);
        Assert.Equal(SamlBindingTypes.HttpPost, options.SingleSignOnEndpoint.BindingType);
        Assert.Equal(Certificate.Thumbprint, Assert.Single(options.SigningCertificates).Thumbprint);
    }

    [Fact]
    public async Task Unsigned_metadata_is_refused_when_a_valid_signature_is_required()
    {
        await Assert.ThrowsAsync<CryptographicException>(() => CreateParser().Parse(Metadata, requireValidMetadataSignature: true));
    }

    [Fact]
    public async Task Metadata_signed_with_a_certificate_that_no_root_trusts_is_refused()
    {
        var signed = Sign(Metadata, CreateCertificate()).OuterXml;

        await Assert.ThrowsAsync<CryptographicException>(() => CreateParser().Parse(signed, requireValidMetadataSignature: true));
        Assert.Throws<CryptographicException>(() => new IdentityServer4.Saml.Parsers.SamlMetadataParser(new IdentityServer4.Saml.Parsers.SamlMetadataSignatureValidator()).Parse(signed));
    }

    [Fact]
    public async Task Both_parsers_read_signed_indented_metadata_of_a_trusted_certificate_whose_key_has_no_use()
    {
        var document = Sign(Metadata.Replace(" use=\"signing\"", "").Replace("</md:IDPSSODescriptor>",
            "  <md:SingleLogoutService Binding=\"urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Redirect\" Location=\"https://idp.localhost/saml/slo\" />\n  </md:IDPSSODescriptor>"), Certificate);

        // The signing certificate is trusted as a root of this user's while the metadata is read.
        using var roots = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
        roots.Open(OpenFlags.ReadWrite);
        var trusted = X509CertificateLoader.LoadCertificate(Certificate.RawData);
        roots.Add(trusted);
        try
        {
            var options = new IdentityServer4.Saml.Parsers.SamlMetadataParser(new IdentityServer4.Saml.Parsers.SamlMetadataSignatureValidator()).Parse(document.OuterXml);

            Assert.Equal(Certificate.Thumbprint, Assert.Single(options.SigningCertificates).Thumbprint);
            Assert.Equal("https://idp.localhost/saml", (await CreateParser().Parse(document.OuterXml, requireValidMetadataSignature: true)).EntityId);
        }
        finally
        {
            roots.Remove(trusted);
        }
    }

    private static XmlDocument Sign(string metadata, X509Certificate2 certificate)
    {
        var document = new XmlDocument { PreserveWhitespace = true };
        document.LoadXml(metadata);
        var signedXml = new SignedXml(document) { SigningKey = certificate.GetRSAPrivateKey() };
        var reference = new Reference("#_metadata");
        reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
        reference.AddTransform(new XmlDsigExcC14NTransform());
        signedXml.AddReference(reference);
        signedXml.KeyInfo.AddClause(new KeyInfoX509Data(certificate));
        signedXml.ComputeSignature();
        document.DocumentElement!.PrependChild(document.ImportNode(signedXml.GetXml(), true));
        return document;
    }

    private static X509Certificate2 CreateCertificate()
    {
        using var rsa = RSA.Create(2048);
        var request = new CertificateRequest("CN=idp.localhost", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        return request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(1));
    }
}
