using System.Security.Cryptography.Xml;
using System.Xml.Linq;

namespace Cydetra.Saml;

/// <summary>
/// Names and URIs of the SAML 2.0 specifications.
/// </summary>
public static class SamlConstants
{
    public static class NameSpaces
    {
        public static readonly XNamespace Protocol = "urn:oasis:names:tc:SAML:2.0:protocol";
        public static readonly XNamespace Assertion = "urn:oasis:names:tc:SAML:2.0:assertion";
        /// <summary>
        /// The SOAP 1.1 envelope namespace, the one SamlArtifactResponse accepts.
        /// </summary>
        public static readonly XNamespace SoapEnvelope = "http://schemas.xmlsoap.org/soap/envelope/";
    }

    /// <summary>
    /// Aliases of SamlBindings, so the two names can't drift apart. Only POST and Redirect are
    /// offered here.
    /// </summary>
    public static class Bindings
    {
        public const string HttpPost = SamlBindings.HttpPost;
        public const string HttpRedirect = SamlBindings.HttpRedirect;
    }

    public static class Versions
    {
        public const string Version20 = "2.0";
    }

    /// <summary>
    /// Form and query parameter names that carry the encoded message.
    /// </summary>
    public static class SamlMessageParameters
    {
        public const string SamlRequest = "SAMLRequest";
        public const string SamlResponse = "SAMLResponse";
    }

    /// <summary>
    /// The only transforms a signature over a SAML message may use.
    /// </summary>
    public static readonly IReadOnlyCollection<string> AllowedTransforms = new[]
    {
        SignedXml.XmlDsigEnvelopedSignatureTransformUrl,
        SignedXml.XmlDsigExcC14NTransformUrl,
        SignedXml.XmlDsigExcC14NWithCommentsTransformUrl
    };
}
