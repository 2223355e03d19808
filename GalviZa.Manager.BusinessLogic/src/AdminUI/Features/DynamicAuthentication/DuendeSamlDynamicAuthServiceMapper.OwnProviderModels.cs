/*
 * Maps between the dynamic authentication model and Duende SAML 2.0 identity providers.
 * DuendeDynamicAuthServiceMapper inherits these static methods and calls them for the SAML2P type.
 * Conversion of the SAML options is delegated to SamlOptionsMapper in both directions.
 */
using AdminUI.Features.DynamicAuthentication;
using Cydetra.AspNetCore.Authentication.Saml2p;
using GalviZa.Manager.BusinessLogic.Constants;
using GalviZa.Manager.BusinessLogic.Models.Duende;

namespace AdminUI.Features.DynamicAuthentication;

public class DuendeSamlDynamicAuthServiceMapper
{
    /// <summary>
    /// Maps the Dynamic authentication model to a Duende Saml provider model 
    /// </summary>
    /// <param name="dynamicAuthModel">External Authentication provider</param>
    /// <param name="existingIdP"></param>
    /// <returns>The saml identity provider model</returns>
    /// <exception cref="ArgumentException">Mapper only handles models with the type of Saml</exception>
    internal static IdentityProvider ToSamlProvider(DynamicAuthenticationModel dynamicAuthModel, IdentityProvider? existingIdP = null)
    {
        if (dynamicAuthModel.Type != DynamicAuthenticationType.SAML2P)
            throw new ArgumentException($"{typeof(DynamicAuthenticationModel)} is not Saml2p provider");

        // Scheme, display name and enabled flag always come from the model. Unlike the OIDC path,
        // only the stored SAML options are reused from an existing provider.
        var identityProvider = new SamlIdentityProvider(dynamicAuthModel.Scheme)
        {
            DisplayName = dynamicAuthModel.DisplayName,
            Enabled = dynamicAuthModel.Enabled,
        };
        // Fresh default options serve a new provider, and the stored options serve an update.
        // Either set is passed to SamlOptionsMapper as the starting options for the model's
        // values.
        var samlAuthenticationOptions = new Saml2pAuthenticationOptions();
        if (existingIdP != null)
        {
            var externalIdp = new SamlIdentityProvider(existingIdP);
            samlAuthenticationOptions = externalIdp.SamlAuthenticationOptions;
        }

        identityProvider.SamlAuthenticationOptions = SamlOptionsMapper.FromModelToEntity(dynamicAuthModel.SamlOptions, samlAuthenticationOptions);
        return identityProvider;
    }

    internal static DynamicAuthenticationModel FromSamlProviderToDynamicAuthModel(IdentityProvider identityProvider)
    {
        if (identityProvider.Type != DynamicAuthConstants.SAML)
            throw new ArgumentException($"{typeof(IdentityProvider)} is not Saml2p provider");

        var samlIdentityProvider = new SamlIdentityProvider(identityProvider);
        // A SAML provider without stored options throws, rather than producing a model with no
        // SamlOptions.
        if (samlIdentityProvider.SamlAuthenticationOptions == null)
            throw new SamlAuthenticationOptionsNotFoundException();

        return new DynamicAuthenticationModel
        {
            Scheme = samlIdentityProvider.Scheme,
            DisplayName = samlIdentityProvider.DisplayName,
            Type = DynamicAuthenticationType.SAML2P,
            Enabled = samlIdentityProvider.Enabled,
            SamlOptions = SamlOptionsMapper.FromEntityToModel(samlIdentityProvider.SamlAuthenticationOptions),
        };
    }
}
