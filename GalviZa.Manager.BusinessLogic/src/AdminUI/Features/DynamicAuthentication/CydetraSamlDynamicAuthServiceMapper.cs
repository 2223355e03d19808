/*
 * Handles the SAML half of the mapping between DynamicAuthenticationModel and
 * CydetraIdentityProviderEntity, and defines SamlOptions, the shape of SAML settings in the UI
 * model. ToSamlProvider merges the model's SamlOptions over any stored Saml2p options and wraps
 * the result in an entity with the SAML handler type. FromSamlProviderToDynamicAuthModel
 * deserializes the stored options and converts them back into SamlOptions. Both methods are
 * internal static so that the derived mapper can dispatch to them.
 */
using AdminUI.Features.DynamicAuthentication;
using GalviZa.Manager.BusinessLogic.Constants;
using GalviZa.Manager.BusinessLogic.Entities;
using GalviZa.Manager.BusinessLogic.Features.DynamicAuthentication.Cydetra;
using GalviZa.Manager.Models.SAML;
using Microsoft.AspNetCore.Authentication;
using Cydetra.AspNetCore.Authentication.Saml2p;
using Cydetra.DynamicAuthenticationProviders.Saml.Serializers.Entities;

namespace AdminUI.Features.DynamicAuthentication
{
    /// <summary>
    /// Holds no state. It only exposes the SAML conversions to derived mappers.
    /// </summary>
    public class CydetraSamlDynamicAuthServiceMapper
    {
        internal static CydetraIdentityProviderEntity ToSamlProvider(DynamicAuthenticationModel dynamicAuthModel, CydetraIdentityProviderEntity? existingIdP = null)
        {
            if (dynamicAuthModel.Type != DynamicAuthenticationType.SAML)
            {
                throw new ArgumentException($"{typeof(DynamicAuthenticationModel)} is not Saml2p provider");
            }

            // A new provider starts from default Saml2p options.
            Saml2pAuthenticationOptions? oldOptions = new Saml2pAuthenticationOptions();

            // If we're editing a provider, we need to re-use already configured options that are not present in DynamicAuthenticationModel
            if (existingIdP != null)
            {
                // Unlike the OIDC path, a null deserialization result does not throw here.
                // oldOptions becomes null and is passed on to FromModelToEntity.
                oldOptions = existingIdP.Options.DeserializeObject<Saml2pAuthenticationOptionsLite>()?.ToOptions();
            }

            // The model's settings are applied over oldOptions, so settings that SamlOptions does
            // not cover can carry over from the stored provider.
            Saml2pAuthenticationOptions newOptions = dynamicAuthModel.SamlOptions.FromModelToEntity(oldOptions);

            // Saml2pAuthenticationHandler is recorded as the handler type, which is what
            // ToDynamicAuthModel matches against IxraVia.Saml.
            CydetraIdentityProviderEntity entity = new CydetraIdentityProviderEntity(
                dynamicAuthModel.Scheme,
                dynamicAuthModel.DisplayName,
                typeof(Saml2pAuthenticationHandler),
                newOptions);

            return entity;
        }

        internal static DynamicAuthenticationModel FromSamlProviderToDynamicAuthModel(CydetraIdentityProviderEntity identityProviderEntity)
        {
            if (!identityProviderEntity.HandlerType.Contains(IxraVia.Saml))
            {
                throw new ArgumentException($"{identityProviderEntity.HandlerType} is not Saml2p provider");
            }

            // Blank stored options are rejected before deserialization is attempted.
            if (string.IsNullOrWhiteSpace(identityProviderEntity.Options))
            {
                throw new SamlAuthenticationOptionsNotFoundException();
            }

            // Deserialize the provider options and re-map them in the model.
            Saml2pAuthenticationOptions? oldOptions = identityProviderEntity.Options.DeserializeObject<Saml2pAuthenticationOptionsLite>()?.ToOptions();

            // Options that deserialize to null throw the same exception as blank ones.
            if (oldOptions == null)
            {
                throw new SamlAuthenticationOptionsNotFoundException();
            }

            DynamicAuthenticationModel dtoSamlProvider = new DynamicAuthenticationModel()
            {
                Scheme = identityProviderEntity.Name,
                DisplayName = identityProviderEntity.DisplayName,
                Type = DynamicAuthenticationType.SAML,
                SamlOptions = oldOptions.FromEntityToModel()
            };

            return dtoSamlProvider;
        }
    }

    /// <summary>
    /// Defaults: a new instance has CallbackPath "/saml/acs", metadata signature validation
    /// switched on, a five-second clock tolerance, and an empty, non-null relay-state list.
    /// </summary>
    public class SamlOptions
    {
        public string SpEntityId { get; set; }

        public string IdpMetadataAddress { get; set; }

        public string SigningCertBase64 { get; set; }

        public string SigningCertPassword { get; set; }

        public string EncryptionCertBase64 { get; set; }

        public string EncryptionCertPassword { get; set; }

        public string CallbackPath { get; set; } = "/saml/acs";

        public string SignInScheme { get; set; }

        public string SignOutScheme { get; set; }

        public string SignedOutCallbackPath { get; set; }

        public string SpMetadataAddress { get; set; }

        public bool RequireEncryptedAssertions { get; set; }

        public bool RequireSignedAssertions { get; set; }

        public bool SignAuthenticationRequests { get; set; }

        public bool RequireValidMetadataSignature { get; set; } = true;

        public bool AllowIdpInitiatedSso { get; set; }

        /// <summary>
        /// Starts empty rather than null, so callers can add to it without a null check.
        /// </summary>
        public List<string> AllowedIdpInitiatedRelayStates { get; set; } = new List<string>();

        public string IdPInitiatedSsoCompletionPath { get; set; }

        /// <summary>
        /// TimeComparisonTolerance (in seconds)
        /// Tolerance to correct clockskew. This mitigates the effect of clockskew when comparing SAML 2.0 Condition timestamps.
        /// </summary>
        public int TimeComparisonTolerance { get; set; } = 5;

        /// <summary>
        /// Carried alongside the raw base64 certificate and password strings above. Neither set of
        /// properties is read or written in this class.
        /// </summary>
        public CertificateDescriptionDTO SigningCertificateDto { get; set; }

        public CertificateDescriptionDTO EncryptionCertificateDto { get; set; }
    }
}
