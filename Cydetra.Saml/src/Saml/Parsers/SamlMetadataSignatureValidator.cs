/*
 * Checks the XML signature on a metadata document's root element against the certificate embedded
 * in that signature. Each failure (no signature, no certificate, a signature that does not
 * validate, or a certificate chain that does not verify) throws a CryptographicException when a
 * valid signature is required. Otherwise it only logs a warning and returns. A missing document
 * element throws regardless of the flag.
 */
using Cydetra.Saml.Exceptions;
using Cydetra.Saml.Extensions;
using Cydetra.Saml.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace Cydetra.Saml.Parsers;

public class SamlMetadataSignatureValidator : ISamlMetadataSignatureValidator
{
    private readonly ILogger<SamlMetadataSignatureValidator> logger;
    private readonly ISamlSignatureValidationService signatureValidationService;

    public SamlMetadataSignatureValidator(ISamlSignatureValidationService signatureValidationService, ILogger<SamlMetadataSignatureValidator> logger)
    {
        this.signatureValidationService = signatureValidationService ?? throw new ArgumentNullException(nameof(signatureValidationService));
        this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    public async Task Validate(string metadataXml, bool requireValidMetadataSignature)
    {
        var metadataDocument = metadataXml.CreateFromString();

        var metadataDocumentElement = metadataDocument.DocumentElement;

        if (metadataDocumentElement == null)
        {
            throw new SamlXmlParsingException("Invalid metadata document. documentElement is null.");
        }

        // GetAttribute returns an empty string when entityID is absent, and the value only feeds
        // log and error messages.
        var entityId = metadataDocumentElement.GetAttribute("entityID");

        // Only a Signature element that is a direct child of the root, in the XML-DSig namespace,
        // counts. A signature nested deeper is treated as absent.
        var signatureElement = metadataDocumentElement["Signature", "http://www.w3.org/2000/09/xmldsig#"];
        if (signatureElement == null)
        {
            var error = $"No signature element could be found in the metadata document's parent node for entityID '{entityId}'.";
            if (requireValidMetadataSignature)
            {
                throw Microsoft.IdentityModel.Logging.LogHelper.LogException<CryptographicException>(error);
            }

            logger.LogWarning(error);
            return;
        }

        var xmlSignature = signatureElement.ToXElement();

        // The Reference URI is read only for messages and is null when no Reference or URI exists.
        var signatureRef = xmlSignature.Descendants().FirstOrDefault(x => x.Name.LocalName == "Reference")?.Attribute("URI")?.Value;

        // The first X509Certificate anywhere under the signature is used, so when several are
        // present only the first counts.
        var certificateElement = xmlSignature.Descendants().FirstOrDefault(x => x.Name.LocalName == "X509Certificate");
        if (certificateElement == null)
        {
            var error = $"No signing certificate could be found in the metadata document for entityID '{entityId}', signature reference '{signatureRef}'.";
            if (requireValidMetadataSignature)
            {
                throw Microsoft.IdentityModel.Logging.LogHelper.LogException<CryptographicException>(error);
            }

            logger.LogWarning(error);

            return;
        }

        // Text that is not valid base64 throws FormatException here, whatever the
        // requireValidMetadataSignature flag is.
        var x509Certificate = X509CertificateLoader.LoadCertificate(Convert.FromBase64String(certificateElement.Value));

        // The certificate comes from the document itself, so the signature proves the metadata's
        // origin only when that certificate also chains to a trusted root.
        var valid = await signatureValidationService.ValidateXmlSignature(metadataDocumentElement, new List<X509Certificate2> { x509Certificate });
        // Both checks must pass. The signature must validate against the embedded certificate, and
        // X509Certificate2.Verify must build a chain under the default policy. For example, a
        // self-signed certificate outside the trust store fails Verify even when the signature is
        // correct.
        if (!valid.IsValid || !x509Certificate.Verify())
        {
            var error = $"The signature of the metadata document could not be verified: entityID '{entityId}', signature reference '{signatureRef}'.";
            if (requireValidMetadataSignature)
            {
                throw Microsoft.IdentityModel.Logging.LogHelper.LogException<CryptographicException>(error);
            }
            logger.LogWarning(error);
        }
    }
}
