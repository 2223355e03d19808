/*
 * Converts between the admin UI's dynamic authentication model and Duende's stored
 * IdentityProvider entity, in both directions. Each public method passes through
 * IdentityProviderMappers to swap between the entity and the in-memory provider. It then picks the
 * OIDC path defined here or the SAML path inherited from DuendeSamlDynamicAuthServiceMapper by
 * provider type, and any other type throws DynamicAuthenticationTypeNotSupportedException. When
 * writing, a stored entity is first turned into a provider so the OIDC path can start from its
 * values and the SAML path from its stored options. When reading, the client secret is masked
 * before it is returned.
 */
using GalviZa.Manager.BusinessLogic.Constants;
using GalviZa.Manager.BusinessLogic.Models.Duende;

namespace AdminUI.Features.DynamicAuthentication
{
    public class DuendeDynamicAuthServiceMapper : DuendeSamlDynamicAuthServiceMapper, IDynamicAuthServiceMapper<global::Duende.IdentityServer.EntityFramework.Entities.IdentityProvider>
    {
        /// <summary>
        /// Builds the entity to save from the model; pass the stored entity when updating so values
        /// the model leaves blank are kept rather than reset.
        /// </summary>
        public global::Duende.IdentityServer.EntityFramework.Entities.IdentityProvider ToIdentityProviderEntity(DynamicAuthenticationModel dynamicAuthModel, global::Duende.IdentityServer.EntityFramework.Entities.IdentityProvider? existingIdPEntity = null)
        {
            IdentityProvider? existingIdP = null;
            if (existingIdPEntity != null)
            {
                // Converting the stored entity first gives both provider paths the same in-memory
                // type to read stored values from.
                existingIdP = IdentityProviderMappers.ToModel(existingIdPEntity);
            }

            IdentityProvider identityProvider;
            switch (dynamicAuthModel.Type)
            {
                case DynamicAuthenticationType.OIDC:
                    identityProvider = ToOidcProvider(dynamicAuthModel, existingIdP);
                    break;
                case DynamicAuthenticationType.SAML2P:
                    identityProvider = ToSamlProvider(dynamicAuthModel, existingIdP);
                    break;
                default:
                    throw new DynamicAuthenticationTypeNotSupportedException(dynamicAuthModel.Type.ToString());
            }

            // Both paths end here, so the returned entity always comes from
            // IdentityProviderMappers, whichever type was chosen.
            return IdentityProviderMappers.ToEntity(identityProvider);
        }

        /// <summary>
        /// Maps the Dynamic authentication model to a Duende Oidc provider model 
        /// </summary>
        /// <param name="dynamicAuthModel">External Authentication provider</param>
        /// <param name="existingIdP"></param>
        /// <returns>The oidc identity provider model</returns>
        /// <exception cref="ArgumentException">Mapper only handles models with the type of Oidc</exception>
        private static IdentityProvider ToOidcProvider(DynamicAuthenticationModel dynamicAuthModel, IdentityProvider? existingIdP = null)
        {
            if (dynamicAuthModel.Type != DynamicAuthenticationType.OIDC)
                throw new ArgumentException($"{typeof(DynamicAuthenticationDto)} is not Oidc provider");

            // A new provider takes its scheme from the model; when a stored provider exists it is
            // replaced by one built from it, so the stored scheme and any field not assigned below
            // keep their stored values.
            var identityProvider = new OidcIdentityProvider(dynamicAuthModel.Scheme);
            if (existingIdP != null)
            {
                identityProvider = new OidcIdentityProvider(existingIdP);
            }

            identityProvider.DisplayName = dynamicAuthModel.DisplayName;
            identityProvider.Enabled = dynamicAuthModel.Enabled;

            // A blank Authority leaves the current value in place: unset for a new provider, the
            // stored one on update.
            if (!string.IsNullOrWhiteSpace(dynamicAuthModel.OidcOptions.Authority))
            {
                identityProvider.Authority = dynamicAuthModel.OidcOptions.Authority;
            }

            // The response type is set to "code" on every write, whatever the model or stored
            // provider holds.
            identityProvider.ResponseType = "code";

            if (!string.IsNullOrWhiteSpace(dynamicAuthModel.OidcOptions.ClientId))
            {
                identityProvider.ClientId = dynamicAuthModel.OidcOptions.ClientId;
            }

            // A null secret keeps the stored one, while an empty string is still assigned.
            if (dynamicAuthModel.OidcOptions.ClientSecret != null)
            {
                identityProvider.ClientSecret = dynamicAuthModel.OidcOptions.ClientSecret;
            }

            // This runs after the secret assignment, so DeleteSecret clears the secret even when a
            // new one was sent in the same request.
            if (dynamicAuthModel.OidcOptions.DeleteSecret)
            {
                identityProvider.ClientSecret = null;
            }

            // A null list keeps the stored scope string untouched.
            if (dynamicAuthModel.OidcOptions.Scope != null)
            {
                // Scopes are joined by spaces below, so an entry such as "read write" would become
                // two scopes, and a blank entry would add stray spaces.
                if (dynamicAuthModel.OidcOptions.Scope.Any(scope => scope.Contains(" ") || string.IsNullOrWhiteSpace(scope)))
                    throw new DynamicAuthenticationContainsInvalidScopeException("One or multiple scopes are invalid");
                // Openid scope should be always included in the scopes requested
                if (!dynamicAuthModel.OidcOptions.Scope.Contains("openid"))
                {
                    // This adds to the caller's own list, so the passed model also ends up
                    // containing "openid".
                    dynamicAuthModel.OidcOptions.Scope.Add("openid");
                }

                // For example, ["profile", "email"] becomes "profile email openid".
                identityProvider.Scope = string.Join(" ", dynamicAuthModel.OidcOptions.Scope);
            }

            // Get Claims from user info endpoint
            identityProvider.GetClaimsFromUserInfoEndpoint = dynamicAuthModel.OidcOptions.GetClaimsFromUserInfoEndpoint;

            identityProvider.UsePkce = dynamicAuthModel.OidcOptions.UsePkce;
            return identityProvider;
        }

        public DynamicAuthenticationModel ToDynamicAuthModel(global::Duende.IdentityServer.EntityFramework.Entities.IdentityProvider identityProviderEntity)
        {
            var identityProvider = IdentityProviderMappers.ToModel(identityProviderEntity);

            DynamicAuthenticationModel dynamicAuthModel;
            switch (identityProviderEntity.Type)
            {
                case "oidc":
                    dynamicAuthModel = FromOidcProviderToDynamicAuthModel(identityProvider);
                    break;
                case "saml2p":
                    dynamicAuthModel = FromSamlProviderToDynamicAuthModel(identityProvider);
                    break;
                default:
                    throw new DynamicAuthenticationTypeNotSupportedException(identityProviderEntity.Type);
            }

            // NonEditable is read straight from the entity after either path, so both OIDC and
            // SAML models carry it.
            dynamicAuthModel.NonEditable = identityProviderEntity.NonEditable;
            return dynamicAuthModel;
        }

        /// <summary>
        /// If Oidc provider type, it maps it to the external auth provider models
        /// </summary>
        /// <param name="identityProvider">OIDC provider model</param>
        /// <returns></returns>
        /// <exception cref="ArgumentException">Mapper only handles OIDC provider types</exception>
        private static DynamicAuthenticationModel FromOidcProviderToDynamicAuthModel(IdentityProvider identityProvider)
        {
            // Also guards direct calls, although ToDynamicAuthModel already chose this path by
            // type.
            if (identityProvider.Type != DynamicAuthConstants.OIDC)
                throw new ArgumentException($"{typeof(IdentityProvider)} is not Oidc provider");


            var externalIdentityProvider = new OidcIdentityProvider(identityProvider);
            var oidcOptions = new DuendeOidcOptions
            {
                Authority = externalIdentityProvider.Authority,
                ClientId = externalIdentityProvider.ClientId,
                ClientSecret = externalIdentityProvider.ClientSecret,
                Scope = externalIdentityProvider.Scope.Split(' '),
                GetClaimsFromUserInfoEndpoint = externalIdentityProvider.GetClaimsFromUserInfoEndpoint,
                UsePkce = externalIdentityProvider.UsePkce
            };

            // For example, "abcdef12" becomes "abc" followed by a fixed run of 15 asterisks, so
            // the real length is not shown. Secrets of three characters or fewer are returned as
            // stored.
            if (!string.IsNullOrEmpty(oidcOptions.ClientSecret) && oidcOptions.ClientSecret.Length > 3)
            {
                oidcOptions.ClientSecret = oidcOptions.ClientSecret.Remove(3) + "***************"; // return first 3 characters
            }

            return new DynamicAuthenticationModel
            {
                Scheme = externalIdentityProvider.Scheme,
                DisplayName = externalIdentityProvider.DisplayName,
                Type = DynamicAuthenticationType.OIDC,
                Enabled = externalIdentityProvider.Enabled,
                OidcOptions = oidcOptions,
            };
        }
    }
}
