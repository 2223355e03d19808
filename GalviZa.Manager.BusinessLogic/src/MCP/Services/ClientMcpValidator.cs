/*
 * Applies partial updates from MCP request sections to an identity-server client, one section per
 * public method, changing the passed client object in place. Each section method returns at once
 * when its section is null. Most then check that the section fits the client's type and allowed
 * grant types, throwing McpException if not, and a hasCustomGrant flag lets several of them skip
 * those checks. Within a section, a null field keeps the client's current value, and Add/Remove
 * lists insert missing entries and delete matching ones. Because changes land directly on the
 * client and checks can throw partway through, a failed call may leave some fields already
 * changed. Sections that test AllowedGrantTypes see whatever grant list the client holds when they
 * run, so their outcome depends on whether UpdateAuthenticationRequest ran first.
 */
using GalviZa.Manager.BusinessLogic.Entities;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Interfaces.Services;
using GalviZa.Manager.BusinessLogic.MCP.Dtos;
using GalviZa.Manager.BusinessLogic.MCP.Models.Client;
using GalviZa.Manager.BusinessLogic.MCP.Models.Client.Update;
using ModelContextProtocol;
using System.Security.Claims;
using System.Text.RegularExpressions;

namespace GalviZa.Manager.BusinessLogic.MCP.Services;

/// <summary>
/// Besides the three injected dependencies it keeps no state between calls.
/// </summary>
public class ClientMcpValidator : IClientMcpValidator
{
    /// <summary>
    /// Resolves identity resource names in UpdateResources; a null result or a blank Name counts as
    /// not found.
    /// </summary>
    private readonly IIdentityResourceService identityResourceService;
    /// <summary>
    /// Resolves API scope names in UpdateResources, with the same not-found rule as the identity
    /// resource lookup.
    /// </summary>
    private readonly IApiResourceService apiResourceService;
    /// <summary>
    /// Source of the current UTC time that stamps Created and Expiration on secrets added by
    /// UpdateSecrets.
    /// </summary>
    private readonly TimeProvider timeProvider;

    public ClientMcpValidator(IIdentityResourceService identityResourceService, IApiResourceService apiResourceService, TimeProvider timeProvider)
    {
        this.identityResourceService = identityResourceService;
        this.apiResourceService = apiResourceService;
        this.timeProvider = timeProvider;
    }

    /// <summary>
    /// NewClientId and NewClientName are ignored when null, empty or whitespace, and trimmed
    /// otherwise, so " app1 " becomes "app1". NewDescription is taken as given, so an empty string
    /// clears the description while null leaves it.
    /// </summary>
    public void UpdateDetails(Client client, UpdateDetailsMcpDto? details)
    {
        if(details == null)
        {
            return;
        }

        client.Enabled = details.Enabled ?? client.Enabled;
        client.ClientId = (!string.IsNullOrWhiteSpace(details.NewClientId) ? details.NewClientId.Trim() : client.ClientId)!;
        client.ClientName = (!string.IsNullOrWhiteSpace(details.NewClientName) ? details.NewClientName.Trim() : client.ClientName)!;
        client.Description = details.NewDescription ?? client.Description;
    }

    /// <summary>
    /// Maps client-type text to the enum without regard to case by lowercasing it first.
    /// "serverside" and "native" pick their PKCE variant from the client's current RequirePkce, so
    /// "Native" with RequirePkce true yields NativePKCE. Any other text, "saml" included, throws
    /// McpException.
    /// </summary>
    private static GenericClientType DetectClientType(Client client, string clientTypeStr) => clientTypeStr.ToLower() switch
    {
        "serverside" => client.RequirePkce ? GenericClientType.ServerSidePKCE : GenericClientType.ServerSide,
        "machine" => GenericClientType.Machine,
        "native" => client.RequirePkce ? GenericClientType.NativePKCE : GenericClientType.Native,
        "device" => GenericClientType.Device,
        "browserbased" => GenericClientType.BrowserBased,
        "ciba" => GenericClientType.CIBAMachine,
        _ => throw new McpException($"Unknown client type: {clientTypeStr}")
    };

    /// <summary>
    /// Application URLs are refused for SAML clients always, and for Machine and CIBAMachine
    /// clients unless hasCustomGrant is true. The lists are then handled in a fixed order: add
    /// callbacks, remove callbacks, add post-logout, remove post-logout, add CORS, remove CORS.
    /// </summary>
    public void UpdateApplicationUrls(Client client, UpdateApplicationUrlsMcpDto? applicationUrls, bool hasCustomGrant = false)
    {
        if (applicationUrls == null)
        {
            return;
        }

        if (client.ClientType == GenericClientType.Saml)
        {
            throw new McpException("The Application URLs section cannot be applied to SAML clients.");
        }

        if (!hasCustomGrant)
        {
            if (client.ClientType == GenericClientType.Machine || client.ClientType == GenericClientType.CIBAMachine)
            {
                throw new McpException("The Application URLs section doesn’t apply to machine-to-machine clients because they have no user interaction and therefore don’t require browser redirect URLs.");
            }
        }

        if (applicationUrls.NewInitiateLoginUri != null)
        {
            if (string.IsNullOrWhiteSpace(applicationUrls.NewInitiateLoginUri))
            {
                client.InitiateLoginUri = null;
            }
            else
            {
                if (!applicationUrls.NewInitiateLoginUri.StartsWith("https://"))
                {
                    throw new McpException("Initiate Login URI must start with 'https://'.");
                }

                client.InitiateLoginUri = applicationUrls.NewInitiateLoginUri.Trim();
            }
        }

        // A blank entry throws as soon as it is reached, and entries earlier in the same list stay
        // added because the client is changed in place. Values already present are skipped.
        if(applicationUrls.AddCallbackUrls != null && applicationUrls.AddCallbackUrls.Any())
        {
            foreach(string callbackUrlToAdd in applicationUrls.AddCallbackUrls)
            {
                if(string.IsNullOrWhiteSpace(callbackUrlToAdd))
                {
                    throw new McpException("Callback URL cannot be empty or whitespace.");
                }

                if (!client.RedirectUris.Contains(callbackUrlToAdd))
                {
                    client.RedirectUris.Add(callbackUrlToAdd!.Trim());
                }
            }
        }

        // Removal matches whole values and ignores names that aren't present. The
        // at-least-one-callback rule is checked only when a removal list is given.
        if(applicationUrls.RemoveCallbackUrls != null && applicationUrls.RemoveCallbackUrls.Any())
        {
            foreach(string callbackUrlToRemove in applicationUrls.RemoveCallbackUrls)
            {
                if (client.RedirectUris.Contains(callbackUrlToRemove))
                {
                    client.RedirectUris.Remove(callbackUrlToRemove);
                }
            }

            if(client.RedirectUris == null || !client.RedirectUris.Any())
            {
                throw new McpException("Client must have at least one callback URL after the update.");
            }
        }

        if(applicationUrls.AddPostLogoutUrls != null && applicationUrls.AddPostLogoutUrls.Any())
        {
            foreach(string postLogoutUrlToAdd in applicationUrls.AddPostLogoutUrls)
            {
                if(string.IsNullOrWhiteSpace(postLogoutUrlToAdd))
                {
                    throw new McpException("Post-logout URL cannot be empty or whitespace.");
                }

                if (!client.PostLogoutRedirectUris.Contains(postLogoutUrlToAdd))
                {
                    client.PostLogoutRedirectUris.Add(postLogoutUrlToAdd!.Trim());
                }
            }
        }

        // Post-logout URLs use the same add and remove rules as callbacks, but they may all be
        // removed, since no count check follows.
        if(applicationUrls.RemovePostLogoutUrls != null && applicationUrls.RemovePostLogoutUrls.Any())
        {
            foreach(string postLogoutUrlToRemove in applicationUrls.RemovePostLogoutUrls)
            {
                if (client.PostLogoutRedirectUris.Contains(postLogoutUrlToRemove))
                {
                    client.PostLogoutRedirectUris.Remove(postLogoutUrlToRemove);
                }
            }
        }

        // CORS entries must not be blank and must be origins rather than URLs with a path, as
        // judged by IsPath.
        if(applicationUrls.AddCorsPolicyUrls != null && applicationUrls.AddCorsPolicyUrls.Any())
        {
            foreach (string corsPolicyUrlToAdd in applicationUrls.AddCorsPolicyUrls)
            {
                if (string.IsNullOrWhiteSpace(corsPolicyUrlToAdd))
                {
                    throw new McpException("CORS URL cannot be empty or whitespace.");
                }

                if (IsPath(corsPolicyUrlToAdd)) 
                {
                    throw new McpException($"CORS URL '{corsPolicyUrlToAdd}' appears to be a path. Please provide a full URL.");
                }

                if (!client.AllowedCorsOrigins.Contains(corsPolicyUrlToAdd))
                {
                    client.AllowedCorsOrigins.Add(corsPolicyUrlToAdd.Trim());
                }
            }
        }

        if(applicationUrls.RemoveCorsPolicyUrls != null && applicationUrls.RemoveCorsPolicyUrls.Any())
        {
            foreach(string corsPolicyUrlToRemove in applicationUrls.RemoveCorsPolicyUrls)
            {
                if (client.AllowedCorsOrigins.Contains(corsPolicyUrlToRemove))
                {
                    client.AllowedCorsOrigins.Remove(corsPolicyUrlToRemove);
                }
            }
        }
    }

    private static bool IsPath(string url)
    {
        Regex regex = new Regex("(^https?://|urn:|tcp://)");

        Match match = regex.Match(url);
        if (!match.Success)
        {
            url = $"http://{url}";
        }
        else if (match.Value == "urn:")
        {
            return false;
        }

        var split = url.Split('/');
        if (url.EndsWith("/"))
        {
            return split.Length > 4;
        }
        return split.Length > 3;
    }

    /// <summary>
    /// Secrets are refused for SAML and WS-Fed always, and for BrowserBased and NativePKCE unless
    /// hasCustomGrant is true. RequireSecret applies to any section object, but secret values are
    /// added only when the section's runtime type is UpdateSecretsMcpDto; for the base type the
    /// method returns right after setting that flag.
    /// </summary>
    public void UpdateSecrets(Client client, BaseUpdateSecretsMcpDto? secrets, bool hasCustomGrant, List<string> warnings)
    {
        if (secrets == null)
        {
            return;
        }

        if (client.ClientType == GenericClientType.Saml || client.ClientType == GenericClientType.WsFed)
        {
            throw new McpException("The Secret section cannot be applied to SAML or WS-Fed clients.");
        }

        if(!hasCustomGrant)
        {
            if (client.ClientType == GenericClientType.BrowserBased || client.ClientType == GenericClientType.NativePKCE)
            {
                throw new McpException("The Secret section is not applicable for public clients like Browser-Based clients, because they cannot securely store a client secret.");
            }
        }

        client.RequireClientSecret = secrets.RequireSecret ?? client.RequireClientSecret;
        if (secrets is not UpdateSecretsMcpDto updateSecretsMcpDto)
        {
            return;
        }

        // Each value is stored as given, with no trimming or duplicate check. A blank value throws
        // after earlier ones are already added, and the warning is appended once per call, not
        // once per secret.
        if(updateSecretsMcpDto.AddSecrets != null && updateSecretsMcpDto.AddSecrets.Any())
        {
            foreach (string secretToAdd in updateSecretsMcpDto.AddSecrets)
            {
                if (string.IsNullOrWhiteSpace(secretToAdd))
                {
                    throw new McpException("Secret value cannot be empty or whitespace.");
                }

                // The clock is read twice, once for Expiration and once for Created. A clock at
                // 10:00 UTC on day 1 gives an expiry of 10:00 on day 31.
                client.ClientSecrets.Add(new Secret()
                {
                    Type = "SharedSecret",
                    Value = secretToAdd,
                    Description = "Secret provided throw MCP. Do not use in production.",
                    Expiration = timeProvider.GetUtcNow().DateTime.AddDays(30),
                    Created = timeProvider.GetUtcNow().DateTime
                });
            }

            warnings.Add("The secret or secrets created will expire in 30 days.");
        }
    }

    /// <summary>
    /// Identity resources and API scopes both land in AllowedScopes. Each requested name is checked
    /// to exist by awaiting the matching service, one name at a time, and the first unknown name
    /// throws, leaving the names before it already added.
    /// </summary>
    public async Task UpdateResources(Client client, UpdateResourcesMcpDto? resourcesSection, bool hasCustomGrant = false)
    {
        if (resourcesSection == null)
        {
            return;
        }

        if (resourcesSection.AddIdentityResources != null && resourcesSection.AddIdentityResources.Any())
        {
            // The machine-client block applies only when the client's sole grant type is
            // client_credentials. A Machine client that also holds another grant, or any client
            // when hasCustomGrant is true, may receive identity resources.
            if(!hasCustomGrant)
            {
                if(client.ClientType == GenericClientType.Machine && client.AllowedGrantTypes.Count == 1 && client.AllowedGrantTypes.Contains("client_credentials"))
                {
                    throw new McpException("Identity Resources cannot be added to machine-to-machine clients because they do not involve user authentication.");
                }
            }

            foreach(string identityResource in resourcesSection.AddIdentityResources)
            {
                IdentityResource? resource = await identityResourceService.GetByIdentityResourceName(identityResource);
                if(resource == null || string.IsNullOrWhiteSpace(resource.Name))
                {
                    throw new McpException($"Identity Resource '{identityResource}' does not exist.");
                }

                if(!client.AllowedScopes.Contains(identityResource))
                {
                    client.AllowedScopes.Add(identityResource);
                }
            }
        }

        // Removal does not check which kind of name it is given. Because both kinds share
        // AllowedScopes, this list can also remove an API scope of the same name, and
        // RemoveApiScopes can likewise remove an identity resource.
        if(resourcesSection.RemoveIdentityResources != null && resourcesSection.RemoveIdentityResources.Any())
        {
            foreach(string identityResource in resourcesSection.RemoveIdentityResources)
            {
                if(client.AllowedScopes.Contains(identityResource))
                {
                    client.AllowedScopes.Remove(identityResource);
                }
            }
        }

        if(resourcesSection.AddApiScopes != null && resourcesSection.AddApiScopes.Any())
        {
            foreach(string identityResource in resourcesSection.AddApiScopes)
            {
                Entities.Services.Scope? resource = await apiResourceService.GetScopeByName(identityResource);
                if (resource == null || string.IsNullOrWhiteSpace(resource.Name))
                {
                    throw new McpException($"API Protected Resource '{identityResource}' does not exist.");
                }

                if (!client.AllowedScopes.Contains(identityResource))
                {
                    client.AllowedScopes.Add(identityResource);
                }
            }
        }

        if (resourcesSection.RemoveApiScopes != null && resourcesSection.RemoveApiScopes.Any())
        {
            foreach (string identityResource in resourcesSection.RemoveApiScopes)
            {
                
                if (client.AllowedScopes.Contains(identityResource))
                {
                    client.AllowedScopes.Remove(identityResource);
                }
            }
        }
    }

    /// <summary>
    /// CIBA settings need the CIBA grant in AllowedGrantTypes, with no hasCustomGrant exception.
    /// This method takes a DuendeClient rather than a Client.
    /// </summary>
    public void UpdateCiba(Entities.Services.DuendeClient client, UpdateCibaMcpDto? cibaSection)
    {
        if (cibaSection == null) 
        {
            return;
        }

        if (!client.AllowedGrantTypes.Contains(global::Duende.IdentityServer.Models.GrantType.Ciba))
        {
            throw new McpException("CIBA settings can only be applied if the client is allowed to use the CIBA grant type.");
        }

        client.CibaLifetime = cibaSection.NewCibaLifetime ?? client.CibaLifetime;
        client.PollingInterval = cibaSection.NewPollingInterval ?? client.PollingInterval;
    }

    /// <summary>
    /// Steps run in a fixed order: grant-type adds, then removes, then a non-empty check, then PKCE
    /// and PAR rules that read the updated grant list. A grant named in both lists ends up removed,
    /// and the non-empty check runs even when the section carries no grant lists.
    /// </summary>
    public void UpdateAuthenticationRequest(Client client, UpdateAuthenticationRequestMcpDto? authenticationRequestSection)
    {
        if (authenticationRequestSection == null)
        {
            return;
        }

        if (client.ClientType == GenericClientType.Saml || client.ClientType == GenericClientType.WsFed)
        {
            throw new McpException("The Authentication Request section cannot be applied to SAML or WS-Fed clients.");
        }

        //grant types
        if (authenticationRequestSection.AddGrantTypes != null && authenticationRequestSection.AddGrantTypes.Any())
        {
            // The whole add list is validated before any entry is added, so one unknown grant
            // leaves AllowedGrantTypes untouched.
            ValidateGrantTypes(authenticationRequestSection.AddGrantTypes);

            foreach(string grantTypeToAdd in authenticationRequestSection.AddGrantTypes)
            {
                if (!client.AllowedGrantTypes.Contains(grantTypeToAdd))
                {
                    client.AllowedGrantTypes.Add(grantTypeToAdd);
                }
            }
        }

        if(authenticationRequestSection.RemoveGrantTypes != null && authenticationRequestSection.RemoveGrantTypes.Any())
        {
            foreach(string grantTypeToRemove in authenticationRequestSection.RemoveGrantTypes)
            {
                if (client.AllowedGrantTypes.Contains(grantTypeToRemove))
                {
                    client.AllowedGrantTypes.Remove(grantTypeToRemove);
                }
            }
        }

        // For example, a client with only client_credentials whose RemoveGrantTypes names
        // client_credentials throws here, after the removal has already been applied to the
        // object.
        if (client.AllowedGrantTypes == null || !client.AllowedGrantTypes.Any())
        {
            throw new McpException("Client must have at least one grant type after the update.");
        }

        //pkce

        if (authenticationRequestSection.RequirePkce != null || authenticationRequestSection.AllowPlainTextInPkce != null)
        {
            // PKCE fields are accepted only when authorization_code, hybrid or the device code
            // grant is still allowed after the grant changes above. Removing authorization_code in
            // the same call can therefore make a PKCE setting fail.
            if (!client.AllowedGrantTypes.Contains(global::Duende.IdentityServer.Models.GrantType.AuthorizationCode) && 
                !client.AllowedGrantTypes.Contains(global::Duende.IdentityServer.Models.GrantType.Hybrid) &&
                !client.AllowedGrantTypes.Contains(global::Duende.IdentityServer.Models.GrantType.DeviceFlow))
            {
                throw new McpException("PKCE settings can only be applied if the client is allowed to use Authorization Code, Hybrid, or Device Flow grant types.");
            }
        }

        client.RequirePkce = authenticationRequestSection.RequirePkce ?? client.RequirePkce;
        client.AllowPlainTextPkce = authenticationRequestSection.AllowPlainTextInPkce ?? client.AllowPlainTextPkce;

        // RequirePkce set to true promotes ServerSide and Native clients to their PKCE types. The
        // promotion also runs when RequirePkce was already true, and nothing here moves a PKCE
        // type back when RequirePkce becomes false.
        if (client.RequirePkce && client.ClientType == GenericClientType.ServerSide)
        {
            client.ClientType = GenericClientType.ServerSidePKCE;
        }

        if(client.RequirePkce && client.ClientType == GenericClientType.Native)
        {
            client.ClientType = GenericClientType.NativePKCE;
        }

        //par
        if (authenticationRequestSection.RequirePushAuthorizationRequests != null || authenticationRequestSection.NewParLifetime != null)
        {
            // PAR fields follow the same grant rule as PKCE, checked against the same updated
            // grant list.
            if (!client.AllowedGrantTypes.Contains(global::Duende.IdentityServer.Models.GrantType.AuthorizationCode) &&
                !client.AllowedGrantTypes.Contains(global::Duende.IdentityServer.Models.GrantType.Hybrid) &&
                !client.AllowedGrantTypes.Contains(global::Duende.IdentityServer.Models.GrantType.DeviceFlow))
            {
                throw new McpException("PAR settings can only be applied if the client is allowed to use Authorization Code, Hybrid, or Device Flow grant types.");
            }
        }

        client.RequirePushedAuthorization = authenticationRequestSection.RequirePushAuthorizationRequests ?? client.RequirePushedAuthorization;
        client.PushedAuthorizationLifetime = authenticationRequestSection.NewParLifetime ?? client.PushedAuthorizationLifetime;
    }

    /// <summary>
    /// Each name must equal one of seven literal values exactly, the device code and CIBA URNs
    /// included. List&lt;string&gt;.Contains compares ordinally, so "Authorization_Code" is
    /// rejected, and any name outside the seven is always refused here.
    /// </summary>
    private void ValidateGrantTypes(List<string> grantTypes)
    {
        List<string> validGrantTypes = new List<string>()
        {
            "implicit",
            "client_credentials",
            "authorization_code",
            "hybrid",
            "password",
            "urn:ietf:params:oauth:grant-type:device_code",
            "urn:openid:params:grant-type:ciba"
        };

        foreach(var grantType in grantTypes)
        {
            if(!validGrantTypes.Contains(grantType))
            {
                throw new McpException($"Invalid grant type: {grantType}. If this is a new custom grant type, please add it via the UI.");
            }
        }
    }

    /// <summary>
    /// Consent fields are refused for SAML and WS-Fed always, and for Machine and CIBAMachine
    /// unless hasCustomGrant is true.
    /// </summary>
    public void UpdateConsent(Client client, UpdateConsentMcpDto? consentSection, bool hasCustomGrant = false)
    {
        if (consentSection == null)
        {
            return;
        }

        if (client.ClientType == GenericClientType.Saml || client.ClientType == GenericClientType.WsFed)
        {
            throw new McpException("The Consent section cannot be applied to SAML or WS-Fed clients.");
        }

        if(!hasCustomGrant)
        {
            if(client.ClientType == GenericClientType.Machine || client.ClientType == GenericClientType.CIBAMachine)
            {
                throw new McpException("The Consent section cannot be applied to machine-to-machine clients because they do not involve user interaction.");
            }
        }

        client.ClientUri = consentSection.NewDisplayUrl ?? client.ClientUri;
        client.LogoUri = consentSection.NewLogoUrl ?? client.LogoUri;
        client.RequireConsent = consentSection.RequireConsent ?? client.RequireConsent;
        client.AllowRememberConsent = consentSection.RememberConsent ?? client.AllowRememberConsent;
        client.ConsentLifetime = consentSection.NewConsentTokenLifetime ?? client.ConsentLifetime;
    }

    /// <summary>
    /// Tokens are refused for SAML and WS-Fed clients. Signing algorithm names are added and
    /// removed without being checked against any list of known algorithms.
    /// </summary>
    public void UpdateTokens(Client client, UpdateTokensMcpDto? tokensSection)
    {
        if (tokensSection == null)
        {
            return;
        }

        if (client.ClientType == GenericClientType.Saml || client.ClientType == GenericClientType.WsFed)
        {
            throw new McpException("The Tokens section cannot be applied to SAML or WS-Fed clients.");
        }

        if (tokensSection.AddIdentityTokenSigningAlgorithms != null && tokensSection.AddIdentityTokenSigningAlgorithms.Any())
        {
            foreach (var algorithm in tokensSection.AddIdentityTokenSigningAlgorithms)
            {
                if (!client.AllowedIdentityTokenSigningAlgorithms.Contains(algorithm))
                {
                    client.AllowedIdentityTokenSigningAlgorithms.Add(algorithm);
                }
            }
        }

        if (tokensSection.RemoveIdentityTokenSigningAlgorithms != null && tokensSection.RemoveIdentityTokenSigningAlgorithms.Any())
        {
            foreach (var algorithm in tokensSection.RemoveIdentityTokenSigningAlgorithms)
            {
                if (client.AllowedIdentityTokenSigningAlgorithms.Contains(algorithm))
                {
                    client.AllowedIdentityTokenSigningAlgorithms.Remove(algorithm);
                }
            }
        }

        client.IdentityTokenLifetime = tokensSection.NewIdentityTokenLifetime ?? client.IdentityTokenLifetime;
        client.AccessTokenLifetime = tokensSection.NewAccessTokenLifetime ?? client.AccessTokenLifetime;
        // This Enum.TryParse overload is case-sensitive and also accepts numeric text. Null, or
        // text that names no AccessTokenType member, keeps the current type, so an unmatched value
        // causes no error.
        client.AccessTokenType = Enum.TryParse(tokensSection.ChangeAccessTokenType, out AccessTokenType accessTokenType) ? accessTokenType : client.AccessTokenType;
        client.IncludeJwtId = tokensSection.IncludeJwtId ?? client.IncludeJwtId;
        client.AllowAccessTokensViaBrowser = tokensSection.AllowAccessTokensToBeSentViaBrowser ?? client.AllowAccessTokensViaBrowser;
        client.AlwaysIncludeUserClaimsInIdToken = tokensSection.AlwaysIncludeUserClaimsInIdToken ?? client.AlwaysIncludeUserClaimsInIdToken;
        // This check comes after the other token fields are assigned, so a failure here leaves
        // those assignments on the client. It reads the grant list as the client holds it at call
        // time.
        if (tokensSection.NewAuthorizationCodeLifetime != null && !client.AllowedGrantTypes.Contains("authorization_code"))
        {
            throw new McpException("Authorization Code Lifetime can only be set if the client is allowed to use the Authorization Code grant type.");
        }

        client.AuthorizationCodeLifetime = tokensSection.NewAuthorizationCodeLifetime ?? client.AuthorizationCodeLifetime;
    }

    /// <summary>
    /// Refresh token settings are refused for SAML and WS-Fed always. Otherwise they need
    /// authorization_code or the device code grant unless hasCustomGrant is true.
    /// </summary>
    public void UpdateRefreshTokens(Client client, UpdateRefreshTokensMcpDto? refreshTokensSection, bool hasCustomGrant = false)
    {
        if (refreshTokensSection == null)
        {
            return;
        }

        if (client.ClientType == GenericClientType.Saml || client.ClientType == GenericClientType.WsFed)
        {
            throw new McpException("The Refresh Tokens section cannot be applied to SAML or WS-Fed clients.");
        }

        if(!hasCustomGrant)
        {
            if (!client.AllowedGrantTypes.Contains("authorization_code") && !client.AllowedGrantTypes.Contains(global::Duende.IdentityServer.Models.GrantType.DeviceFlow))
            {
                throw new McpException("Refresh Tokens can only be allowed if the client is allowed to use Authorization Code or Device Flow grant types.");
            }
        }
        
        client.AllowOfflineAccess = refreshTokensSection.AllowOfflineAccess ?? client.AllowOfflineAccess;
        client.UpdateAccessTokenClaimsOnRefresh = refreshTokensSection.UpdateAccessTokenClaimsOnRefresh ?? client.UpdateAccessTokenClaimsOnRefresh;
        client.AbsoluteRefreshTokenLifetime = refreshTokensSection.NewAbsoluteRefreshTokenLifetime ?? client.AbsoluteRefreshTokenLifetime;
        // The two booleans each pick an enum case. For usage, true means ReUse and false means
        // OneTimeOnly; for expiration, true means Sliding and false means Absolute. Null leaves
        // the current setting.
        if (refreshTokensSection.RefreshTokenCanBeReused != null)
        {
            client.RefreshTokenUsage = refreshTokensSection.RefreshTokenCanBeReused.Value ? TokenUsage.ReUse : TokenUsage.OneTimeOnly;
        }
        if (refreshTokensSection.EnableSlidingTokenExpiry != null)
        {
            client.RefreshTokenExpiration = refreshTokensSection.EnableSlidingTokenExpiry.Value ? TokenExpiration.Sliding : TokenExpiration.Absolute;
        }
        client.SlidingRefreshTokenLifetime = refreshTokensSection.NewSlidingRefreshTokenLifetime ?? client.SlidingRefreshTokenLifetime;
    }

    /// <summary>
    /// Refused for SAML and WS-Fed, and otherwise needs authorization_code, implicit or hybrid
    /// unless hasCustomGrant is true. A null URI keeps the current one, so this section cannot
    /// clear a logout URI to null; an empty string is stored as given.
    /// </summary>
    public void UpdateSingleSignOut(Client client, ClientSingleSignOutMcpDto? singleSignOutSection, bool hasCustomGrant = false)
    {
        if (singleSignOutSection == null)
        {
            return;
        }

        if (client.ClientType == GenericClientType.Saml || client.ClientType == GenericClientType.WsFed)
        {
            throw new McpException("The Single Sign-Out section cannot be applied to SAML or WS-Fed clients.");
        }

        if(!hasCustomGrant)
        {
            if (!client.AllowedGrantTypes.Contains("authorization_code") && 
                !client.AllowedGrantTypes.Contains("implicit") && 
                !client.AllowedGrantTypes.Contains("hybrid"))
            {
                throw new McpException("Single Sign-Out settings can only be applied if the client is allowed to use Authorization Code, Implicit, or Hybrid grant types.");
            }
        }
        
        client.FrontChannelLogoutUri = singleSignOutSection.FrontChannelLogoutUri ?? client.FrontChannelLogoutUri;
        client.FrontChannelLogoutSessionRequired = singleSignOutSection.FrontChannelLogoutSessionRequired ?? client.FrontChannelLogoutSessionRequired;
        client.BackChannelLogoutUri = singleSignOutSection.BackChannelLogoutUri ?? client.BackChannelLogoutUri;
        client.BackChannelLogoutSessionRequired = singleSignOutSection.BackChannelLogoutSessionRequired ?? client.BackChannelLogoutSessionRequired;
    }

    /// <summary>
    /// Device flow settings have no SAML or WS-Fed test. They rely only on the device code grant
    /// being present, a check that hasCustomGrant switches off.
    /// </summary>
    public void UpdateDeviceFlow(Client client, UpdateDeviceFlowMcpDto? deviceFlowSection, bool hasCustomGrant = false)
    {
        if (deviceFlowSection == null)
        {
            return;
        }

        if(!hasCustomGrant)
        {
            if (!client.AllowedGrantTypes.Contains(global::Duende.IdentityServer.Models.GrantType.DeviceFlow))
            {
                throw new McpException("Device Flow settings can only be applied if the client is allowed to use the Device Flow grant type.");
            }
        }

        client.DeviceCodeLifetime = deviceFlowSection.DeviceFlowRequestLifetime ?? client.DeviceCodeLifetime;
        client.UserCodeType = deviceFlowSection.UserCodeGeneratorType ?? client.UserCodeType;
    }

    /// <summary>
    /// Refused for SAML and WS-Fed. The two flags are assigned before the claim lists are
    /// processed, so they stay set even if a claim entry throws.
    /// </summary>
    public void UpdateClaims(Client client, UpdateClaimsMcpDto? claimsSection)
    {
        if (claimsSection == null)
        {
            return;
        }

        if (client.ClientType == GenericClientType.Saml || client.ClientType == GenericClientType.WsFed)
        {
            throw new McpException("The Claims section cannot be applied to SAML or WS-Fed clients.");
        }

        client.AlwaysSendClientClaims = claimsSection.AlwaysSendClaims ?? client.AlwaysSendClientClaims;
        client.ClientClaimsPrefix = claimsSection.PrefixClaims ?? client.ClientClaimsPrefix;

        // Added claims are not checked for repeats, so the same type and value pair can appear
        // twice. A blank Type throws with earlier claims already added.
        if(claimsSection.AddClaims != null && claimsSection.AddClaims.Any())
        {
            foreach (var claimToAdd in claimsSection.AddClaims)
            {
                if (string.IsNullOrWhiteSpace(claimToAdd.Type))
                {
                    throw new McpException("Claim type cannot be empty or whitespace.");
                }

                client.Claims.Add(new Claim(claimToAdd.Type, claimToAdd.Value));
            }
        }

        if(claimsSection.RemoveClaims != null && claimsSection.RemoveClaims.Any())
        {
            foreach(ClaimMcpDto claimToRemove in claimsSection.RemoveClaims)
            {
                // Each removal entry deletes only the first claim whose Type and Value both match
                // exactly. Removing a pair stored twice needs the entry listed twice.
                Claim? matchingClaim = client.Claims.FirstOrDefault(c => c.Type == claimToRemove.Type && c.Value == claimToRemove.Value);
                if (matchingClaim != null)
                {
                    client.Claims.Remove(matchingClaim);
                }
            }
        }
    }

    /// <summary>
    /// SAML and WS-Fed clients pass here. The check fails only when the client has none of the
    /// authorization_code, implicit, hybrid or device code grants and is neither SAML nor WS-Fed,
    /// and hasCustomGrant skips it.
    /// </summary>
    public void UpdateIdentityProviders(Client client, UpdateIdentityProvidersMcpDto? identityProvidersSection, bool hasCustomGrant = false)
    {
        if (identityProvidersSection == null) 
        {
            return;
        }

        if(!hasCustomGrant)
        {
            if (!client.AllowedGrantTypes.Contains("authorization_code") &&
                !client.AllowedGrantTypes.Contains("implicit") &&
                !client.AllowedGrantTypes.Contains("hybrid") &&
                !client.AllowedGrantTypes.Contains(global::Duende.IdentityServer.Models.GrantType.DeviceFlow) && 
                client.ClientType != GenericClientType.Saml && 
                client.ClientType != GenericClientType.WsFed)
            {
                throw new McpException("External Identity Provider settings can only be applied if the client is allowed to use Authorization Code, Implicit, Hybrid, or Device Flow grant types, or if the client is a SAML or WS-Fed client.");
            }
        }

        client.EnableLocalLogin = identityProvidersSection.EnableLocalLogin ?? client.EnableLocalLogin;

        // Provider names are added and removed by exact match, without checking that such a
        // provider exists.
        if(identityProvidersSection.AddIdentityProviders != null && identityProvidersSection.AddIdentityProviders.Any())
        {
            foreach(var providerToAdd in identityProvidersSection.AddIdentityProviders)
            {
                if (!client.IdentityProviderRestrictions.Contains(providerToAdd))
                {
                    client.IdentityProviderRestrictions.Add(providerToAdd);
                }
            }
        }

        if(identityProvidersSection.RemoveIdentityProviders != null && identityProvidersSection.RemoveIdentityProviders.Any())
        {
            foreach (var providerToRemove in identityProvidersSection.RemoveIdentityProviders)
            {
                if (client.IdentityProviderRestrictions.Contains(providerToRemove))
                {
                    client.IdentityProviderRestrictions.Remove(providerToRemove);
                }
            }
        }
    }

    /// <summary>
    /// DPoP is refused for SAML and WS-Fed, and otherwise needs authorization_code or
    /// client_credentials unless hasCustomGrant is true.
    /// </summary>
    public void UpdateDpop(Client client, UpdateDpopMcpDto? dpopSection, bool hasCustomGrant = false)
    {
        if (dpopSection == null)
        {
            return;
        }

        if (client.ClientType == GenericClientType.Saml || client.ClientType == GenericClientType.WsFed)
        {
            throw new McpException("The DPoP section cannot be applied to SAML or WS-Fed clients.");
        }

        if(!hasCustomGrant)
        {
            if (!client.AllowedGrantTypes.Contains("authorization_code") &&
                !client.AllowedGrantTypes.Contains("client_credentials"))
            {
                throw new McpException("DPoP settings can only be applied if the client is allowed to use Authorization Code or Client Credentials grant types.");
            }
        }
        
        client.RequireDPoP = dpopSection.RequireDPoP ?? client.RequireDPoP;
        // As with the access token type, null or unparseable NewValidationMode text keeps the
        // current mode.
        client.DPoPValidationMode = Enum.TryParse(dpopSection.NewValidationMode, out global::Duende.IdentityServer.Models.DPoPTokenExpirationValidationMode mode) ? mode : client.DPoPValidationMode;
        // NewClockSkew is in seconds, so 300 sets a 5-minute skew. When it is null, the current
        // skew is rebuilt from its own TotalSeconds, which leaves it unchanged.
        client.DPoPClockSkew = TimeSpan.FromSeconds(dpopSection.NewClockSkew ?? client.DPoPClockSkew.TotalSeconds);
    }

    /// <summary>
    /// Runs no type or grant checks, so these two fields can be set on any client, SAML and WS-Fed
    /// included.
    /// </summary>
    public void UpdateOthers(Client client, UpdateOthersMcpDto? othersSection)
    {
        if (othersSection == null)
        {
            return;
        }

        client.UserSsoLifetime = othersSection.SsoLifetime ?? client.UserSsoLifetime;
        client.PairWiseSubjectSalt = othersSection.PairWiseSubjectSalt ?? client.PairWiseSubjectSalt;
    }

    /// <summary>
    /// Only checks that the client is WS-Fed. No field of the section is copied onto the client.
    /// </summary>
    public void UpdateRelyingParty(Client client, UpdateRelyingPartyMcpDto? relyingPartySection)
    {
        if (relyingPartySection == null)
        {
            return;
        }

        if (client.ClientType != GenericClientType.WsFed)
        {
            throw new McpException("Relying Party settings can only be applied to clients of type WS-Fed.");
        }
    }
}
