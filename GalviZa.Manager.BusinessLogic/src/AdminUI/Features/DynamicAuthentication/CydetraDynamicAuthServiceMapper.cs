/*
 * Converts between the admin UI's DynamicAuthenticationModel and the stored
 * CydetraIdentityProviderEntity, in both directions, for OIDC and SAML providers.
 * ToIdentityProviderEntity switches on the model's Type and sends OIDC to the builder in this
 * class and SAML to the builder inherited from CydetraSamlDynamicAuthServiceMapper.
 * ToDynamicAuthModel chooses its path by searching the entity's HandlerType string for the IxraVia
 * markers. When an existing entity is passed in, its serialized options become the base, so
 * settings the model does not carry survive an edit. On the way back to the model, the client
 * secret is masked.
 */
using GalviZa.Manager.BusinessLogic.Constants;
using GalviZa.Manager.BusinessLogic.Entities;
using GalviZa.Manager.BusinessLogic.Features.DynamicAuthentication.Cydetra;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.OpenIdConnect;
using Microsoft.AspNetCore.Http;
using Microsoft.IdentityModel.Protocols.OpenIdConnect;
using Cydetra.AspNetCore.Authentication.Saml2p;
using Cydetra.DynamicAuthenticationProviders.Saml.Serializers.Entities;
using Cydetra.DynamicAuthenticationProviders.Serializers.Entities;
using System.Text.Json;

namespace AdminUI.Features.DynamicAuthentication
{
    /// <summary>
    /// Inherits the SAML mapper so that its internal static SAML builders can be called without a
    /// qualifier.
    /// </summary>
    public class CydetraDynamicAuthServiceMapper : CydetraSamlDynamicAuthServiceMapper, IDynamicAuthServiceMapper<CydetraIdentityProviderEntity>
    {
        public CydetraIdentityProviderEntity ToIdentityProviderEntity(DynamicAuthenticationModel dynamicAuthModel, CydetraIdentityProviderEntity? existingIdPEntity = null)
        {
            // Only OIDC and SAML are mapped. Any other Type throws, with the type name in the
            // message.
            CydetraIdentityProviderEntity response = dynamicAuthModel.Type switch
            {
                DynamicAuthenticationType.OIDC => ToOidcProvider(dynamicAuthModel, existingIdPEntity),
                DynamicAuthenticationType.SAML => ToSamlProvider(dynamicAuthModel, existingIdPEntity),
                _ => throw new DynamicAuthenticationTypeNotSupportedException(dynamicAuthModel.Type.ToString())
            };

            return response;
        }

        private static CydetraIdentityProviderEntity ToOidcProvider(DynamicAuthenticationModel dynamicAuthModel, CydetraIdentityProviderEntity? existingIdP = null)
        {
            // Repeats the dispatch check so that a direct call with a model of the wrong type
            // fails early.
            if (dynamicAuthModel.Type != DynamicAuthenticationType.OIDC)
            {
                throw new ArgumentException($"{typeof(DynamicAuthenticationModel)} is not Oidc provider");
            }

            // A new provider starts from default options. The stored options replace them only
            // when an existing entity is being edited.
            OpenIdConnectOptionsLiteExtended? oidcOptions = new OpenIdConnectOptionsLiteExtended();

            if (existingIdP != null)
            {
                // Stored options that deserialize to null throw here. They are not silently
                // replaced by defaults.
                oidcOptions = existingIdP.Options.DeserializeObject<OpenIdConnectOptionsLiteExtended>()
                    ?? throw new DynamicAuthOptionsDeserializationException($"{nameof(existingIdP.Options)} failed to deserialize to ${typeof(OpenIdConnectOptionsLiteExtended)}");
            }

            // This pattern test also fails when OidcOptions is null, so a missing options block
            // throws as well.
            if (dynamicAuthModel.OidcOptions is not OidcOptions modelOidcOptions)
            {
                throw new OidcAuthenticationOptionsNotFoundException($"{nameof(dynamicAuthModel.OidcOptions)} cannot be converted to ${typeof(OidcOptions)}");
            }

            oidcOptions.Authority = modelOidcOptions.Authority;
            oidcOptions.ClientId = modelOidcOptions.ClientId;

            // A blank secret keeps the stored one. An edit form that leaves the secret empty
            // therefore does not wipe it.
            if (!string.IsNullOrWhiteSpace(modelOidcOptions.ClientSecret))
            {
                oidcOptions.ClientSecret = modelOidcOptions.ClientSecret;
            }

            // This runs after the assignment above, so DeleteSecret wins. A model with
            // ClientSecret "abc" and DeleteSecret true ends with a null secret.
            if (modelOidcOptions.DeleteSecret)
            {
                oidcOptions.ClientSecret = null;
            }

            // The response type is always set to authorization code, whatever the model holds.
            oidcOptions.ResponseType = OpenIdConnectResponseType.Code;
            oidcOptions.CallbackPath = new PathString(modelOidcOptions.CallbackPath);
            oidcOptions.SignInScheme = modelOidcOptions.SignInScheme;
            oidcOptions.SignOutScheme = modelOidcOptions.SignOutScheme;
            oidcOptions.SignedOutCallbackPath = new PathString(modelOidcOptions.SignedOutCallbackPath);
            oidcOptions.SignedOutRedirectUri = modelOidcOptions.SignedOutRedirectUri;
            oidcOptions.GetClaimsFromUserInfoEndpoint = modelOidcOptions.GetClaimsFromUserInfoEndpoint;
            oidcOptions.RefreshOnIssuerKeyNotFound = modelOidcOptions.RefreshMetadataOnIssuerKeyNotFound;
            oidcOptions.Resource = modelOidcOptions.Resource;
            oidcOptions.ResponseMode = modelOidcOptions.ResponseMode;
            oidcOptions.Prompt = modelOidcOptions.Prompt;
            oidcOptions.RemoteSignOutPath = new PathString(modelOidcOptions.RemoteSignOutPath);
            oidcOptions.UseTokenLifetime = modelOidcOptions.UseTokenLifetime;
            oidcOptions.SkipUnrecognizedRequests = modelOidcOptions.SkipUnrecognizedRequests;
            oidcOptions.DisableTelemetry = modelOidcOptions.DisableTelemetry;
            oidcOptions.UsePkce = modelOidcOptions.UsePkce;
            oidcOptions.SaveTokens = modelOidcOptions.SaveTokens;
            // A null model value becomes UseIfAvailable. Any other int is cast straight to the
            // enum.
            oidcOptions.PushedAuthorizationBehavior = (Microsoft.AspNetCore.Authentication.OpenIdConnect.PushedAuthorizationBehavior)(modelOidcOptions.PushedAuthorizationBehavior ?? (int)Microsoft.AspNetCore.Authentication.OpenIdConnect.PushedAuthorizationBehavior.UseIfAvailable);
            oidcOptions.AdditionalAuthorizationParameters = modelOidcOptions.AdditionalAuthorizationParameters ?? new Dictionary<string, string>();
            oidcOptions.Properties = modelOidcOptions.Properties ?? new Dictionary<string, JsonElement>();
            // The model gives seconds, so 300 becomes five minutes. A null value keeps the
            // interval from the stored or default options.
            oidcOptions.AutomaticRefreshInterval = modelOidcOptions.MetadataRefreshInterval.HasValue
                ? TimeSpan.FromSeconds(modelOidcOptions.MetadataRefreshInterval.Value)
                : oidcOptions.AutomaticRefreshInterval;
            oidcOptions.MapInboundClaims = modelOidcOptions.MapInboundClaims;

            // A null scope list is treated as empty here. Every scope must be non-blank and free
            // of spaces, or the whole mapping throws. Scopes already present are not added twice.
            foreach (string scope in modelOidcOptions.Scope ?? new List<string>())
            {
                if (scope.Contains(' ') || string.IsNullOrWhiteSpace(scope))
                {
                    throw new DynamicAuthenticationContainsInvalidScopeException("One or multiple scopes are invalid");
                }

                if (!oidcOptions.Scope.Contains(scope))
                {
                    oidcOptions.Scope.Add(scope);
                }
            }

            // Removes stored scopes that the model no longer lists, but never "openid". If the
            // model's Scope is null nothing is removed, so null means keep the stored scopes.
            // ToList takes a snapshot, because removing from the collection while it is being
            // enumerated would throw. For example, stored [openid, profile, email] with model
            // [email, api] becomes [openid, profile, email, api] after the add loop, and then
            // [openid, email, api].
            foreach (string existingScope in oidcOptions.Scope.Where(existingScope => modelOidcOptions.Scope != null
                                                                                      && existingScope != "openid"
                                                                                      && !modelOidcOptions.Scope.Contains(existingScope))
                                                              .ToList())
            {
                oidcOptions.Scope.Remove(existingScope);
            }

            // Adds "openid" for a new provider whose model omits it, so the final list always
            // contains it.
            if (!oidcOptions.Scope.Contains("openid"))
            {
                oidcOptions.Scope.Add("openid");
            }

            // The entity records OpenIdConnectHandler as its handler type. ToDynamicAuthModel
            // later finds it by searching that type name for IxraVia.Oidc.
            CydetraIdentityProviderEntity idpEntity = new CydetraIdentityProviderEntity(
                dynamicAuthModel.Scheme,
                dynamicAuthModel.DisplayName,
                typeof(OpenIdConnectHandler),
                oidcOptions.ToOptions());

            return idpEntity;
        }

        /// <summary>
        /// The OIDC marker is tested first. If HandlerType contains neither marker, type stays
        /// empty and the switch throws with the handler type in the message.
        /// </summary>
        public DynamicAuthenticationModel ToDynamicAuthModel(CydetraIdentityProviderEntity identityProviderEntity)
        {
            string type = string.Empty;

            if (identityProviderEntity.HandlerType.Contains(IxraVia.Oidc))
            {
                type = "oidc";
            }
            else if (identityProviderEntity.HandlerType.Contains(IxraVia.Saml))
            {
                type = "saml2p";
            }

            return type switch
            {
                "oidc" => FromOidcProviderToDynamicAuthModel(identityProviderEntity),
                "saml2p" => FromSamlProviderToDynamicAuthModel(identityProviderEntity),
                _ => throw new DynamicAuthenticationTypeNotSupportedException(identityProviderEntity.HandlerType)
            };
        }

        private static DynamicAuthenticationModel FromOidcProviderToDynamicAuthModel(CydetraIdentityProviderEntity identityProviderEntity)
        {
            if (!identityProviderEntity.HandlerType.Contains(IxraVia.Oidc))
            {
                throw new ArgumentException($"{identityProviderEntity.HandlerType} is not Oidc provider");
            }

            // Null deserialized options throw instead of producing an empty model.
            OpenIdConnectOptionsExtended oidcOptions = identityProviderEntity.Options.DeserializeObject<OpenIdConnectOptionsLiteExtended>()?.ToOptions()
                                        ?? throw new OidcAuthenticationOptionsNotFoundException();

            // Mirrors the reverse mapping: the refresh interval goes back to seconds and
            // PushedAuthorizationBehavior back to its int value.
            OidcOptions optionsDto = new OidcOptions()
            {
                Authority = oidcOptions.Authority,
                ClientId = oidcOptions.ClientId,
                ClientSecret = oidcOptions.ClientSecret,
                Scope = oidcOptions.Scope,
                GetClaimsFromUserInfoEndpoint = oidcOptions.GetClaimsFromUserInfoEndpoint,
                UsePkce = oidcOptions.UsePkce,
                CallbackPath = oidcOptions.CallbackPath,
                SignInScheme = oidcOptions.SignInScheme,
                SignOutScheme = oidcOptions.SignOutScheme,
                RemoteSignOutPath = oidcOptions.RemoteSignOutPath,
                SignedOutRedirectUri = oidcOptions.SignedOutRedirectUri,
                SignedOutCallbackPath = oidcOptions.SignedOutCallbackPath,
                RefreshMetadataOnIssuerKeyNotFound = oidcOptions.RefreshOnIssuerKeyNotFound,
                SaveTokens = oidcOptions.SaveTokens,
                UseTokenLifetime = oidcOptions.UseTokenLifetime,
                SkipUnrecognizedRequests = oidcOptions.SkipUnrecognizedRequests,
                DisableTelemetry = oidcOptions.DisableTelemetry,
                Resource = oidcOptions.Resource,
                ResponseMode = oidcOptions.ResponseMode,
                Prompt = oidcOptions.Prompt,
                MapInboundClaims = oidcOptions.MapInboundClaims,
                MetadataRefreshInterval = oidcOptions.AutomaticRefreshInterval.TotalSeconds,
                PushedAuthorizationBehavior = (int)oidcOptions.PushedAuthorizationBehavior,
                AdditionalAuthorizationParameters = oidcOptions.AdditionalAuthorizationParameters,
                Properties = oidcOptions.Properties ?? new Dictionary<string, JsonElement>(),
            };

            // Keeps the first three characters and appends fifteen asterisks, so "s3cretValue"
            // becomes "s3c***************". A secret of three characters or fewer is returned as
            // it is.
            if (!string.IsNullOrEmpty(optionsDto.ClientSecret) && optionsDto.ClientSecret.Length > 3)
            {
                optionsDto.ClientSecret = optionsDto.ClientSecret.Remove(3) + "***************";
            }

            // The entity's Name becomes the model's Scheme, matching the Scheme that
            // ToOidcProvider passes as the entity's first argument.
            DynamicAuthenticationModel oidcProvider = new DynamicAuthenticationModel()
            {
                Scheme = identityProviderEntity.Name,
                DisplayName = identityProviderEntity.DisplayName,
                Type = DynamicAuthenticationType.OIDC,
                OidcOptions = optionsDto,
            };

            return oidcProvider;
        }
    }
}
