/*
 * Converts between DynamicAuthenticationModel and Duende's stored IdentityProvider entity, in both
 * directions. On write, ToIdentityProviderEntity turns an existing entity into a Duende model. It
 * passes the request to the OIDC builder here or the SAML builder inherited from
 * DuendeSamlDynamicAuthServiceMapper, then converts the result back with ToEntity. On read,
 * ToDynamicAuthModel dispatches on the entity's stored Type string and copies NonEditable straight
 * from the entity. The OIDC reader masks the client secret, so a read model holds a shortened
 * secret, not the stored one.
 */
using Duende.IdentityServer.EntityFramework.Mappers;
using Duende.IdentityServer.Models;
using GalviZa.Manager.BusinessLogic.Constants;
using Microsoft.AspNetCore.Authentication.OpenIdConnect;
using Microsoft.IdentityModel.Protocols.OpenIdConnect;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using Duende.IdentityServer.EntityFramework.Entities;
using IdentityProvider = Duende.IdentityServer.EntityFramework.Entities.IdentityProvider;
using IdentityProviderModel = Duende.IdentityServer.Models.IdentityProvider;

namespace AdminUI.Features.DynamicAuthentication
{
    public class DuendeDynamicAuthServiceMapper : DuendeSamlDynamicAuthServiceMapper, IDynamicAuthServiceMapper<IdentityProvider>, IDynamicAuthServiceMapper
    {
     
        /// <summary>
        /// Passing existingIdPEntity lets the builders start from that provider's stored values;
        /// with null a fresh provider is built.
        /// </summary>
        public IdentityProvider ToIdentityProviderEntity(DynamicAuthenticationModel dynamicAuthModel, IdentityProvider existingIdPEntity  = null)
        {
            IdentityProviderModel existingIdPModel = null;
            if (existingIdPEntity is not null)
            {
                existingIdPModel = existingIdPEntity.ToModel();
            }
            
            // Type selects the builder; any enum value other than OIDC or SAML throws
            // DynamicAuthenticationTypeNotSupportedException with the type name as its message.
            IdentityProviderModel identityProvider = dynamicAuthModel.Type switch
            {
                    DynamicAuthenticationType.OIDC => ToOidcProvider(dynamicAuthModel, existingIdPModel),
                    DynamicAuthenticationType.SAML => ToSamlProvider(dynamicAuthModel, existingIdPModel),
                    _ => throw new DynamicAuthenticationTypeNotSupportedException(dynamicAuthModel.Type.ToString())
            };
            
            return identityProvider.ToEntity();
        }
        
        #region OIDC

        private static IdentityProviderModel ToOidcProvider(DynamicAuthenticationModel dynamicAuthModel, IdentityProviderModel existingIdP = null)
        {
            if (dynamicAuthModel.Type is not AdminUI.Features.DynamicAuthentication.DynamicAuthenticationType.OIDC)
            {
                throw new ArgumentException($"{typeof(DynamicAuthenticationDto)} is not Oidc provider");
            }

            var oidcIdP = new Duende.IdentityServer.Models.OidcProvider() ;
            if(existingIdP is not null)
            {
                // Starting from the existing provider means Authority, ClientId, secret and scope
                // stay as stored unless the checks below overwrite them.
                oidcIdP = new(existingIdP);
            }

            oidcIdP.Scheme = dynamicAuthModel.Scheme;
            oidcIdP.DisplayName = dynamicAuthModel.DisplayName;
            oidcIdP.Enabled = dynamicAuthModel.Enabled;

            // A blank Authority or ClientId leaves the current value in place rather than clearing
            // it.
            if (!string.IsNullOrWhiteSpace(dynamicAuthModel.OidcOptions.Authority))
            {
                oidcIdP.Authority = dynamicAuthModel.OidcOptions.Authority;
            }

            // The response type is fixed to authorization code whatever the model says.
            oidcIdP.ResponseType = OpenIdConnectResponseType.Code;

            if (!string.IsNullOrWhiteSpace(dynamicAuthModel.OidcOptions.ClientId))
            {
                oidcIdP.ClientId = dynamicAuthModel.OidcOptions.ClientId;
            }

            // A null secret keeps the current one. A masked secret from the read path is not null,
            // so feeding a read model back unchanged stores the masked text.
            if (dynamicAuthModel.OidcOptions.ClientSecret is not null)
            {
                oidcIdP.ClientSecret = dynamicAuthModel.OidcOptions.ClientSecret;
            }

            // Checked after the secret is set, so DeleteSecret wins even when a new secret is
            // supplied in the same request.
            if (dynamicAuthModel.OidcOptions.DeleteSecret)
            {
                oidcIdP.ClientSecret = null;
            }

            // A null Scope leaves the stored scope untouched.
            if (dynamicAuthModel.OidcOptions.Scope is not null)
            {
                // Scopes are joined with spaces below and split on spaces when read, so each entry
                // must be non-blank and space-free. For example, 'profile email' as one entry
                // would come back as two.
                if (dynamicAuthModel.OidcOptions.Scope.Any(scope => scope.Contains(" ") || string.IsNullOrWhiteSpace(scope)))
                {
                    throw new DynamicAuthenticationContainsInvalidScopeException("One or multiple scopes are invalid");
                }

                // openid is added to the caller's own list when absent, e.g. [profile] is stored
                // as 'profile openid'.
                if (!dynamicAuthModel.OidcOptions.Scope.Contains("openid"))
                {
                    dynamicAuthModel.OidcOptions.Scope.Add("openid");
                }

                oidcIdP.Scope = string.Join(" ", dynamicAuthModel.OidcOptions.Scope);
            }

            oidcIdP.GetClaimsFromUserInfoEndpoint = dynamicAuthModel.OidcOptions.GetClaimsFromUserInfoEndpoint;
            oidcIdP.UsePkce = dynamicAuthModel.OidcOptions.UsePkce;

            return oidcIdP;
        }
        #endregion

        #region To dynamicAuthModel

        /// <summary>
        /// Here Type is the entity's stored string, so it is matched against DynamicAuthConstants
        /// rather than the enum.
        /// </summary>
        public DynamicAuthenticationModel ToDynamicAuthModel(IdentityProvider identityProviderEntity)
        {
            IdentityProviderModel identityProviderModel = identityProviderEntity.ToModel();
                
            DynamicAuthenticationModel dynamicAuthModel = identityProviderEntity.Type switch
            {

                DynamicAuthConstants.OIDC => FromOidcProviderToDynamicAuthModel(identityProviderModel),
                DynamicAuthConstants.SAML => FromSamlProviderToDynamicAuthModel(identityProviderModel),
                _ => throw new DynamicAuthenticationTypeNotSupportedException(identityProviderEntity.Type)
            };
            
            // NonEditable is filled in after the per-type reader has built the model.
            dynamicAuthModel.NonEditable = identityProviderEntity.NonEditable;

            return dynamicAuthModel;

        }
        
        #region OIDC

        private static DynamicAuthenticationModel FromOidcProviderToDynamicAuthModel(IdentityProviderModel identityProvider)
        {
            if (identityProvider.Type is not GalviZa.Manager.BusinessLogic.Constants.DynamicAuthConstants.OIDC)
            {
                throw new ArgumentException($"{typeof(IdentityProviderModel)} is not Oidc provider");
            }

            // Wrapping the generic provider as OidcProvider exposes its OIDC settings as typed
            // properties.
            var oidcIdP = new OidcProvider(identityProvider);

            // Scope is split on single spaces, mirroring the join on write. DeleteSecret stays
            // false.
            var oidcOptions = new DuendeOidcOptions
            {
                Authority = oidcIdP.Authority,
                ClientId = oidcIdP.ClientId,
                ClientSecret = oidcIdP.ClientSecret,
                Scope = oidcIdP.Scope.Split(' '),
                GetClaimsFromUserInfoEndpoint = oidcIdP.GetClaimsFromUserInfoEndpoint ,
                UsePkce = oidcIdP.UsePkce
            };
            // Secrets longer than three characters keep their first three followed by fifteen
            // asterisks, e.g. 'abcdef123' becomes 'abc***************'. Shorter secrets are
            // returned unchanged.
            if (!string.IsNullOrEmpty(oidcOptions.ClientSecret) && oidcOptions.ClientSecret.Length > 3)
            {
              
                oidcOptions.ClientSecret = string.Concat(oidcOptions.ClientSecret.Remove(3), "***************");
            }

            // Type is set from the enum. NonEditable is left for ToDynamicAuthModel to fill.
            DynamicAuthenticationModel dynamicAuthDto = new()
            {
                Scheme = oidcIdP.Scheme,
                DisplayName = oidcIdP.DisplayName,
                Type = AdminUI.Features.DynamicAuthentication.DynamicAuthenticationType.OIDC,
                Enabled = oidcIdP.Enabled,
                OidcOptions = oidcOptions
            };
            return dynamicAuthDto;
        }
        
        #endregion

        #endregion
    }
    
}
