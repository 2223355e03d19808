/*
 * Builds a Client model from a wizard's description of a new client, configured for one of several
 * client kinds. Shared descriptive fields are copied first and the protocol defaults to OpenID
 * Connect. A switch on ClientType then assigns the grant types, secrets, URI sets and PKCE and
 * token flags for that kind. List inputs are copied into HashSets, so duplicate entries collapse,
 * and null scope or URI lists become empty sets. An unrecognised kind throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Interfaces.Mappers;
using GrantTypes = Duende.IdentityServer.Models.GrantTypes;
using GalviZa.Manager.BusinessLogic.Models.Clients;

namespace GalviZa.Manager.BusinessLogic.Logic.Mappers
{
    public class GenericClientMapper: IMapper<NewGenericWizardClient, Client>
    {
        public Client Map(NewGenericWizardClient input)
        {
            // A null input yields a null result rather than an exception, so callers must check
            // for null before using the Client.
            if (input == null)
            {
                return null;
            }
            // OpenID Connect is the default protocol; only the Saml and WsFed cases replace it
            // below.
            var cl = new Client(input.ClientType)
            {
                ClientId = input.ClientId,
                ClientName = input.ClientName,
                ClientUri = input.ClientUri,
                LogoUri = input.LogoUri,
                Description = input.Description,
                ProtocolType = global::Duende.IdentityServer.IdentityServerConstants.ProtocolTypes.OpenIdConnect,
                RequireConsent = input.RequireConsent,
            };
            // A null scope list gives an empty set, and duplicates collapse, e.g. ["api", "api"]
            // becomes one entry.
            cl.AllowedScopes = new HashSet<string>(input.AllowedScopes ?? new List<string>());

            // Each case sets only what its kind needs. Properties a case leaves alone keep
            // whatever value Client gave them, e.g. Machine gets no redirect URIs.
            switch (input.ClientType)
            {
                case GenericClientType.LegacyClientSide:
                    cl.AllowedGrantTypes = GrantTypes.Implicit.ToList();
                    cl.AllowAccessTokensViaBrowser = true;
                    cl.AllowOfflineAccess = false; // Refresh tokens not possible in browser (we are also not including offline_access scope)
                    cl.RedirectUris = new HashSet<string>(input.RedirectUris ?? new List<string>());
                    cl.PostLogoutRedirectUris = new HashSet<string>(input.PostLogoutRedirectUris ?? new List<string>());
                    cl.AllowedCorsOrigins = new HashSet<string>(input.AllowedCorsOrigins ?? new List<string>());
                    break;

                case GenericClientType.ServerSide:
                    cl.AllowedGrantTypes = GrantTypes.Hybrid.ToList();
                    // Kinds that take secrets (ServerSide, Machine, Native, ServerSidePKCE) need
                    // input.Secrets to be non-null, because it goes straight to the HashSet
                    // constructor, which throws on null.
                    cl.ClientSecrets = new HashSet<Secret>(input.Secrets);
                    cl.RedirectUris = new HashSet<string>(input.RedirectUris ?? new List<string>());
                    cl.PostLogoutRedirectUris = new HashSet<string>(input.PostLogoutRedirectUris ?? new List<string>());
                    cl.AllowedCorsOrigins = new HashSet<string>(input.AllowedCorsOrigins ?? new List<string>());
                    break;

                case GenericClientType.Machine:
                    cl.AllowedGrantTypes = GrantTypes.ClientCredentials.ToList();
                    cl.ClientSecrets = new HashSet<Secret>(input.Secrets);
                    break;

                case GenericClientType.Native:
                    cl.AllowedGrantTypes = GrantTypes.Hybrid.ToList();
                    cl.ClientSecrets = new HashSet<Secret>(input.Secrets);
                    cl.RequirePkce = true;
                    cl.RequireClientSecret = true; // NOTE: This is not the recommended configuration for native mobile or desktop apps
                    cl.RedirectUris = new HashSet<string>(input.RedirectUris ?? new List<string>());
                    break;

                // Device sets only its grant type, and Saml below sets only its protocol, so
                // neither copies redirect URIs or secrets.
                case GenericClientType.Device:
                    cl.AllowedGrantTypes = GrantTypes.DeviceFlow.ToList();
                    break;

                case GenericClientType.Saml:
                    cl.ProtocolType = global::Duende.IdentityServer.IdentityServerConstants.ProtocolTypes.Saml2p;
                    break;

                case GenericClientType.WsFed:
                    cl.ProtocolType = global::Duende.IdentityServer.IdentityServerConstants.ProtocolTypes.WsFederation;
                    cl.RedirectUris = new HashSet<string>(input.RedirectUris ?? new List<string>());
                    break;
                
                // This is a public client with no secret. It uses code flow with PKCE where the
                // plain-text method is refused, and no tokens or refresh tokens are handed to the
                // browser.
                case GenericClientType.BrowserBased:
                    cl.AllowedGrantTypes = GrantTypes.Code.ToList();
                    cl.AllowPlainTextPkce = false;
                    cl.RequireClientSecret = false;
                    // The lifetime is stored in seconds, so 30 minutes becomes 30 × 60 = 1800.
                    cl.AccessTokenLifetime = (int)TimeSpan.FromMinutes(30).TotalSeconds;
                    cl.AllowAccessTokensViaBrowser = false;
                    cl.AllowOfflineAccess = false; // No refresh tokens from the browser
                    cl.RedirectUris = new HashSet<string>(input.RedirectUris ?? new List<string>());
                    cl.PostLogoutRedirectUris = new HashSet<string>(input.PostLogoutRedirectUris ?? new List<string>());
                    cl.AllowedCorsOrigins = new HashSet<string>(input.AllowedCorsOrigins ?? new List<string>());
                    cl.RequirePkce = true;
                    break;
                
                // This mirrors ServerSide, but it uses authorization code with required PKCE
                // instead of hybrid.
                case GenericClientType.ServerSidePKCE:
                    cl.AllowedGrantTypes = GrantTypes.Code.ToList();
                    cl.ClientSecrets = new HashSet<Secret>(input.Secrets);
                    cl.RedirectUris = new HashSet<string>(input.RedirectUris ?? new List<string>());
                    cl.PostLogoutRedirectUris = new HashSet<string>(input.PostLogoutRedirectUris ?? new List<string>());
                    cl.AllowedCorsOrigins = new HashSet<string>(input.AllowedCorsOrigins ?? new List<string>());
                    cl.RequirePkce = true;
                    break;
                
                // Any ClientType value without a case, including an undefined enum value, ends
                // here, so a new kind needs its own case.
                default:
                    throw new ArgumentOutOfRangeException();
            }
            
            return cl;
        }
    }
}
