/*
 * Converts between the admin UI's SAML settings model and the Saml2p authentication options, in
 * both directions. FromModelToEntity copies the model's fields onto an options object and turns
 * uploaded base64 certificates into certificate objects. FromEntityToModel reads the same fields
 * back and reduces each certificate to a description DTO. Because the reverse mapping emits only
 * descriptions and never base64 data, a model that goes out and comes back unchanged keeps the
 * stored certificates instead of clearing them.
 */
using Cydetra.AspNetCore.Authentication.Saml2p;
using GalviZa.Manager.BusinessLogic.Logic;
using GalviZa.Manager.BusinessLogic.Logic.Extensions;
using GalviZa.Manager.Models.SAML;

namespace AdminUI.Features.DynamicAuthentication
{
    public static class SamlOptionsMapper
    {
        /// <summary>
        /// When existingOptions is given, that same instance is modified and returned, so the
        /// caller's object changes too; otherwise a new options object is filled. Settings are
        /// overwritten from the model even when the model's value is null, except the SP metadata
        /// path, which keeps its old value when the model's is blank.
        /// </summary>
        public static Saml2pAuthenticationOptions FromModelToEntity(this SamlOptions modelOptions, Saml2pAuthenticationOptions existingOptions = null)
        {
            var options = new Saml2pAuthenticationOptions();
            if (existingOptions != null)
            {
                options = existingOptions;
            }

            // Created on demand because an existing options object may lack it, and every service
            // provider setting below writes through it.
            if (options.ServiceProviderOptions == null)
            {
                options.ServiceProviderOptions = new SpOptions();
            }

            options.ServiceProviderOptions.EntityId = modelOptions.SpEntityId;

            // A blank or whitespace address leaves MetadataPath as it was rather than clearing it.
            if (!String.IsNullOrWhiteSpace(modelOptions.SpMetadataAddress))
            {
                options.ServiceProviderOptions.MetadataPath = modelOptions.SpMetadataAddress;
            }

            options.IdentityProviderMetadataAddress = modelOptions.IdpMetadataAddress;

            options.CallbackPath = modelOptions.CallbackPath;
            options.SignInScheme = modelOptions.SignInScheme;
            options.SignOutScheme = modelOptions.SignOutScheme;
            options.SignedOutCallbackPath = modelOptions.SignedOutCallbackPath;
            options.ServiceProviderOptions.RequireEncryptedAssertions = modelOptions.RequireEncryptedAssertions;
            options.ServiceProviderOptions.WantAssertionsSigned = modelOptions.RequireSignedAssertions;
            options.RequireValidMetadataSignature = modelOptions.RequireValidMetadataSignature;
            options.ServiceProviderOptions.SignAuthenticationRequests = modelOptions.SignAuthenticationRequests;
            options.AllowIdpInitiatedSso = modelOptions.AllowIdpInitiatedSso;
            options.IdPInitiatedSsoCompletionPath = modelOptions.IdPInitiatedSsoCompletionPath;
            options.AllowedIdpInitiatedRelayStates = modelOptions.AllowedIdpInitiatedRelayStates;
            options.TimeComparisonTolerance = modelOptions.TimeComparisonTolerance;

            // when all cert info is null, clear the certs.
            if (modelOptions.SigningCertificateDto == null && modelOptions.SigningCertBase64 == null)
            {
                // Clearing needs both the description and the upload to be absent, so a DTO with
                // no upload keeps the existing certificate.
                options.ServiceProviderOptions.SigningCertificate = null;
            }

            // when all cert info is null, clear the certs.
            if (modelOptions.EncryptionCertificateDto == null && modelOptions.EncryptionCertBase64 == null)
            {
                // Same rule for the encryption certificate: it is cleared only when both its DTO
                // and its base64 value are null.
                options.ServiceProviderOptions.EncryptionCertificate = null;
            }

            // A non-blank upload replaces the certificate, and the model's password is passed to
            // ToX509Certificate2. An empty or whitespace string with no DTO is neither null nor
            // non-blank, so the certificate is neither cleared nor replaced.
            if (!String.IsNullOrWhiteSpace(modelOptions.SigningCertBase64))
            {
                options.ServiceProviderOptions.SigningCertificate = modelOptions.SigningCertBase64.ToX509Certificate2(modelOptions.SigningCertPassword);
            }

            if (!String.IsNullOrWhiteSpace(modelOptions.EncryptionCertBase64))
            {
                options.ServiceProviderOptions.EncryptionCertificate = modelOptions.EncryptionCertBase64.ToX509Certificate2(modelOptions.EncryptionCertPassword);
            }

            return options;
        }

        /// <summary>
        /// ServiceProviderOptions and AllowedIdpInitiatedRelayStates are dereferenced without
        /// checks, so both must be set. The three path properties reach the model as strings
        /// through .Value.
        /// </summary>
        public static SamlOptions FromEntityToModel(this Saml2pAuthenticationOptions entityOptions)
        {
            var samlOptions = new SamlOptions()
            {
                SpEntityId = entityOptions.ServiceProviderOptions.EntityId,
                IdpMetadataAddress = entityOptions.IdentityProviderMetadataAddress,
                SpMetadataAddress = entityOptions.ServiceProviderOptions.MetadataPath.Value,
                CallbackPath = entityOptions.CallbackPath,
                SignInScheme = entityOptions.SignInScheme,
                SignOutScheme = entityOptions.SignOutScheme,
                SignedOutCallbackPath = entityOptions.SignedOutCallbackPath.Value,
                RequireEncryptedAssertions = entityOptions.ServiceProviderOptions.RequireEncryptedAssertions,
                RequireSignedAssertions = entityOptions.ServiceProviderOptions.WantAssertionsSigned,
                RequireValidMetadataSignature = entityOptions.RequireValidMetadataSignature,
                SignAuthenticationRequests = entityOptions.ServiceProviderOptions.SignAuthenticationRequests,
                AllowIdpInitiatedSso = entityOptions.AllowIdpInitiatedSso,
                IdPInitiatedSsoCompletionPath = entityOptions.IdPInitiatedSsoCompletionPath.Value,
                AllowedIdpInitiatedRelayStates = entityOptions.AllowedIdpInitiatedRelayStates.ToList(),
                TimeComparisonTolerance = entityOptions.TimeComparisonTolerance,
            };

            // Only the subject, thumbprint and validity dates reach the model, never the
            // certificate data or a password. A missing certificate leaves the DTO null.
            if (entityOptions.ServiceProviderOptions.SigningCertificate != null)
            {
                samlOptions.SigningCertificateDto = new CertificateDescriptionDTO
                {
                    Subject = entityOptions.ServiceProviderOptions.SigningCertificate.Subject,
                    Thumbprint = entityOptions.ServiceProviderOptions.SigningCertificate.Thumbprint,
                    ValidFrom = entityOptions.ServiceProviderOptions.SigningCertificate.NotBefore,
                    Expiration = entityOptions.ServiceProviderOptions.SigningCertificate.NotAfter
                };
            }

            if (entityOptions.ServiceProviderOptions.EncryptionCertificate != null)
            {
                samlOptions.EncryptionCertificateDto = new CertificateDescriptionDTO
                {
                    Subject = entityOptions.ServiceProviderOptions.EncryptionCertificate.Subject,
                    Thumbprint = entityOptions.ServiceProviderOptions.EncryptionCertificate.Thumbprint,
                    ValidFrom = entityOptions.ServiceProviderOptions.EncryptionCertificate.NotBefore,
                    Expiration = entityOptions.ServiceProviderOptions.EncryptionCertificate.NotAfter
                };
            }

            return samlOptions;
        }
    }
}
