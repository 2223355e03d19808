/*
 * Builds an IdentityServer client record from the wizard's description of a new client. It first
 * fills the fields every client type shares: id, name, URIs, description, consent flag, scopes and
 * the "oidc" protocol. It then switches on the client type to set grant types, secrets, PKCE
 * rules, token options and the redirect, post-logout and CORS lists that type uses. Null input
 * yields null. Null scope or URI lists become empty sets. A client type with no case throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Interfaces.Mappers;
using GalviZa.Manager.BusinessLogic.Models.Clients;

namespace GalviZa.Manager.BusinessLogic.Logic.Mappers.IdentityServerMappers
{
    public class IdentityServerGenericClientMapper : IMapper<NewGenericWizardClient, Client>
    {
        public Client Map(NewGenericWizardClient input)
        {
            if (input is null)
            {
                return null;
            }

            // ProtocolType starts as "oidc" for all types, and only the Saml and WsFed cases below
            // replace it.
            var client = new IdentityServerClient(input.ClientType)
            {
                ClientId = input.ClientId,
                ClientName = input.ClientName,
                ClientUri = input.ClientUri,
                LogoUri = input.LogoUri,
                Description = input.Description,
                ProtocolType = "oidc",
                RequireConsent = input.RequireConsent
            };


            // Building a HashSet drops duplicate scopes, so ["api", "api", "openid"] becomes two
            // entries, and a null scope list becomes an empty set instead of null.
            client.AllowedScopes = new HashSet<string>(input.AllowedScopes ?? new List<string>());

            switch (input.ClientType)
            {
                case GenericClientType.LegacyClientSide:
                    client.AllowedGrantTypes = Constants.GrantTypes.Implicit.ToList();
                    client.AllowAccessTokensViaBrowser = true;
                    // Only this case and BrowserBased set AllowOfflineAccess; the other cases
                    // leave whatever value the client already has.
                    client.AllowOfflineAccess = false; // refresh tokens not allowed via implicit flow
                    client.RedirectUris = new HashSet<string>(input.RedirectUris ?? new List<string>());
                    client.PostLogoutRedirectUris = new HashSet<string>(input.PostLogoutRedirectUris ?? new List<string>());
                    client.AllowedCorsOrigins = new HashSet<string>(input.AllowedCorsOrigins ?? new List<string>());
                    break;
                case GenericClientType.ServerSide:
                    client.AllowedGrantTypes = Constants.GrantTypes.Hybrid.ToList();
                    // Unlike the URI lists, Secrets gets no null fallback, so a null Secrets list
                    // makes the HashSet constructor throw ArgumentNullException; the same holds in
                    // the Machine, Native, NativePKCE and ServerSidePKCE cases.
                    client.ClientSecrets = new HashSet<Secret>(input.Secrets);
                    client.RedirectUris = new HashSet<string>(input.RedirectUris ?? new List<string>());
                    client.PostLogoutRedirectUris = new HashSet<string>(input.PostLogoutRedirectUris ?? new List<string>());
                    client.AllowedCorsOrigins = new HashSet<string>(input.AllowedCorsOrigins ?? new List<string>());
                    break;
                // A client-credentials client gets no redirect, post-logout or CORS lists from the
                // input.
                case GenericClientType.Machine:
                    client.AllowedGrantTypes = Constants.GrantTypes.ClientCredentials.ToList();
                    client.ClientSecrets = new HashSet<Secret>(input.Secrets);
                    break;
                // Native differs from NativePKCE only in its grant types: hybrid here,
                // authorization code there. Both require PKCE and a client secret and copy only
                // redirect URIs.
                case GenericClientType.Native:
                    client.AllowedGrantTypes = Constants.GrantTypes.Hybrid.ToList();
                    client.ClientSecrets = new HashSet<Secret>(input.Secrets);
                    client.RequirePkce = true;
                    client.RequireClientSecret = true;
                    client.RedirectUris = new HashSet<string>(input.RedirectUris ?? new List<string>());
                    break;
                case GenericClientType.NativePKCE:
                    client.AllowedGrantTypes = Constants.GrantTypes.Code.ToList();
                    client.ClientSecrets = new HashSet<Secret>(input.Secrets);
                    client.RequirePkce = true;
                    client.RequireClientSecret = true;
                    client.RedirectUris = new HashSet<string>(input.RedirectUris ?? new List<string>());
                    break;
                // Device clients get only a grant type here, with no secrets or URI lists copied
                // from the input.
                case GenericClientType.Device:
                    client.AllowedGrantTypes = Constants.GrantTypes.DeviceFlow.ToList();
                    break;
                // SAML clients change only the protocol; no grant types, secrets or URIs are set
                // in this case.
                case GenericClientType.Saml:
                    client.ProtocolType = "saml2p";
                    break;
                case GenericClientType.WsFed:
                    client.ProtocolType = "wsfed";
                    client.RedirectUris = new HashSet<string>(input.RedirectUris ?? new List<string>());
                    break;
                case GenericClientType.BrowserBased:
                    client.AllowedGrantTypes = Constants.GrantTypes.Code.ToList();
                    // With plain-text PKCE disallowed and RequirePkce on, the code challenge
                    // cannot use the plain method, and no client secret is demanded.
                    client.AllowPlainTextPkce = false;
                    client.RequireClientSecret = false;
                    // Thirty minutes converted to seconds gives an access token lifetime of 1800.
                    client.AccessTokenLifetime = (int)TimeSpan.FromMinutes(30).TotalSeconds;
                    client.AllowAccessTokensViaBrowser = false;
                    client.AllowOfflineAccess = false;
                    client.RedirectUris = new HashSet<string>(input.RedirectUris ?? new List<string>());
                    client.PostLogoutRedirectUris = new HashSet<string>(input.PostLogoutRedirectUris ?? new List<string>());
                    client.AllowedCorsOrigins = new HashSet<string>(input.AllowedCorsOrigins ?? new List<string>());
                    client.RequirePkce = true;
                    break;
                case GenericClientType.ServerSidePKCE:
                    client.AllowedGrantTypes = Constants.GrantTypes.Code.ToList();
                    client.ClientSecrets = new HashSet<Secret>(input.Secrets);
                    client.RedirectUris = new HashSet<string>(input.RedirectUris ?? new List<string>());
                    client.PostLogoutRedirectUris = new HashSet<string>(input.PostLogoutRedirectUris ?? new List<string>());
                    client.AllowedCorsOrigins = new HashSet<string>(input.AllowedCorsOrigins ?? new List<string>());
                    client.RequirePkce = true;
                    break;
                default:
                    // Any ClientType value without a case above, such as an integer cast to the
                    // enum, ends the mapping with an exception.
                    throw new ArgumentOutOfRangeException();
            }

            return client;
        }

    }
}
