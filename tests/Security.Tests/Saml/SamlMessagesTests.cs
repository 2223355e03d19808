using System.Xml;
using System.Xml.Linq;
using Cydetra.Saml.Configuration;
using Cydetra.Saml.Models;
using Cydetra.Saml.Services;
using Cydetra.Saml.TokenHandling;
using Microsoft.IdentityModel.Tokens.Saml2;
using Xunit;

namespace Security.Tests.Saml;

/// <summary>The SAML library's (Cydetra.Saml) message models and assertion reader on messages as other parties send them.</summary>
public class SamlMessagesTests
{
    private static readonly XNamespace Samlp = "urn:oasis:names:tc:SAML:2.0:protocol";

    [Fact]
    public void Status_message_is_written_and_read_beside_the_status_code()
    {
        var response = new SamlResponse { Type = "Response", IssueInstant = "2024-01-01T00:00:00Z", Status = new SamlResponseStatus("urn:oasis:names:tc:SAML:2.0:status:Requester") { Message = "Unknown user" } };
        var xml = response.ToXml().OuterXml;

        var status = XElement.Parse(xml).Element(Samlp + "Status");
        // The schema puts StatusMessage after StatusCode, so the order of the children is checked,
        // not just their presence.
        Assert.Equal(new[] { "StatusCode", "StatusMessage" }, status.Elements().Select(x => x.Name.LocalName));
        Assert.Equal("Unknown user", new SamlResponse(xml).Status.Message);

        // The written Status element is reused inside a SOAP envelope. That checks the artifact
        // response reads the same code and message when they arrive nested in a Body.
        var artifactResponse = new SamlArtifactResponse($"""
            <s:Envelope xmlns:s="http://schemas.xmlsoap.org/soap/envelope/"><s:Body>
              <samlp:ArtifactResponse xmlns:samlp="{Samlp}" ID="_1" Version="2.0" IssueInstant="2024-01-01T00:00:00Z" InResponseTo="_0">
                {status}
              </samlp:ArtifactResponse>
            </s:Body></s:Envelope>
            """);
        // The null-conditional lets a missing Status fail as an assertion rather than as a
        // NullReferenceException.
        Assert.Equal("urn:oasis:names:tc:SAML:2.0:status:Requester", artifactResponse.Status?.Code);
        Assert.Equal("Unknown user", artifactResponse.Status.Message);
    }

    [Fact]
    public void An_authentication_context_declaration_is_read_as_a_declaration()
    {
        // The AuthnContext holds only an AuthnContextDecl and no AuthnContextClassRef.
        var assertion = """
            <saml:Assertion xmlns:saml="urn:oasis:names:tc:SAML:2.0:assertion" ID="_a" Version="2.0" IssueInstant="2024-01-01T00:00:00Z">
              <saml:Issuer>https://idp.localhost</saml:Issuer>
              <saml:Subject><saml:NameID>alice</saml:NameID></saml:Subject>
              <saml:AuthnStatement AuthnInstant="2024-01-01T00:00:00Z"><saml:AuthnContext><saml:AuthnContextDecl>urn:example:declaration</saml:AuthnContextDecl></saml:AuthnContext></saml:AuthnStatement>
            </saml:Assertion>
            """;
        using var reader = XmlReader.Create(new StringReader(assertion));

        var context = new SamlSerializer(new SamlDecryptionService(), new SamlSpOptions()).ReadAssertion(reader)
            .Statements.OfType<Saml2AuthenticationStatement>().Single().AuthenticationContext;

        // With no class reference in the XML, ClassReference has to stay null rather than take the
        // declaration's value.
        Assert.Null(context.ClassReference);
        Assert.Equal(new Uri("urn:example:declaration"), context.DeclarationReference);
    }
}
