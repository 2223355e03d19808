/*
 * Builds and reads SAML dynamic identity providers. The class is the base whose static methods the
 * Duende mapper calls for the SAML case. On write, the model's scheme, name and enabled flag go
 * onto a new SamlDynamicIdentityProvider, and SamlOptionsMapper merges the model's SamlOptions
 * into fresh or stored Saml2pAuthenticationOptions. On read, the stored provider is unwrapped and
 * its options are converted back with the same mapper; a provider without options fails.
 */
using Duende.IdentityServer;
using Duende.IdentityServer.Models;
using GalviZa.Manager.BusinessLogic.Constants;
using Cydetra.AspNetCore.Authentication.Saml2p;
using Cydetra.Saml.DuendeIdentityServer.DynamicProviders;
using Cydetra.Saml.IdentityProvider.Storage.EntityFramework.Entities;
using System;
using IdentityProviderModel = Duende.IdentityServer.Models.IdentityProvider;

namespace AdminUI.Features.DynamicAuthentication
{
    public class DuendeSamlDynamicAuthServiceMapper
    {
        internal static IdentityProviderModel ToSamlProvider(DynamicAuthenticationModel dynamicAuthModel, IdentityProviderModel existingIdP = null)
        {
            if (dynamicAuthModel.Type is not DynamicAuthenticationType.SAML)
            {
                throw new ArgumentException($"{typeof(DynamicAuthenticationModel)} is not Saml2p provider");
            }

            // Unlike the OIDC path, a new provider object is always created; only the SAML options
            // are taken from the existing one.
            var samlIdP = new SamlDynamicIdentityProvider();
            samlIdP.Scheme = dynamicAuthModel.Scheme;
            samlIdP.DisplayName = dynamicAuthModel.DisplayName;
            samlIdP.Enabled = dynamicAuthModel.Enabled;

           
            
            Saml2pAuthenticationOptions samlAuthenticationOptions = new Saml2pAuthenticationOptions(); // If null First time Creation
            
            
            
            // On update, the stored Saml2pAuthenticationOptions replace the fresh instance as the
            // target passed to SamlOptionsMapper.
            if (existingIdP is not null)
            {
                SamlDynamicIdentityProvider existingSaml = new(existingIdP);

                samlAuthenticationOptions = existingSaml.SamlAuthenticationOptions;
            }
            samlIdP.SamlAuthenticationOptions = SamlOptionsMapper.FromModelToEntity(dynamicAuthModel.SamlOptions, samlAuthenticationOptions);

            return samlIdP;
        }
        #region To dynamicAuthModel

        
        #region SAML
        internal static DynamicAuthenticationModel FromSamlProviderToDynamicAuthModel(IdentityProviderModel identityProvider)
        {
            if (identityProvider.Type is not GalviZa.Manager.BusinessLogic.Constants.DynamicAuthConstants.SAML)
            {
                throw new ArgumentException($"{typeof(IdentityProviderModel)} is not Saml2p provider");
            }

            SamlDynamicIdentityProvider samlIdP = new(identityProvider);

            // A stored SAML provider without options throws
            // SamlAuthenticationOptionsNotFoundException rather than returning a model with empty
            // options.
            if (samlIdP.SamlAuthenticationOptions is null)
            {
                throw new SamlAuthenticationOptionsNotFoundException();
            }


            DynamicAuthenticationModel dynamicAuthDto = new()
            {
                Scheme = samlIdP.Scheme,
                DisplayName = samlIdP.DisplayName,
                Type = AdminUI.Features.DynamicAuthentication.DynamicAuthenticationType.SAML,
                Enabled = samlIdP.Enabled,
                SamlOptions = SamlOptionsMapper.FromEntityToModel(samlIdP.SamlAuthenticationOptions),
            };

            return dynamicAuthDto;
        } 

        #endregion

        #endregion
    }
}
