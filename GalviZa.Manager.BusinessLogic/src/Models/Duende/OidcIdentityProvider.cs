/*
 * Gives an OpenID Connect view of an identity provider whose type is fixed to "oidc", exposing
 * typed properties stored as strings in the base Properties bag under their own property names.
 * Getters supply defaults when a key is absent, so an empty bag reads as an id_token response with
 * the openid scope, PKCE on and userinfo claims fetched.
 */
namespace GalviZa.Manager.BusinessLogic.Models.Duende
{
    public class OidcIdentityProvider : IdentityProvider
    {
        public OidcIdentityProvider(string scheme) : base(scheme, "oidc")
        {
        }

        /// <summary>
        /// Throws ArgumentException unless the existing provider's Type is exactly "oidc", compared
        /// case-sensitively.
        /// </summary>
        public OidcIdentityProvider(IdentityProvider existing) : base("oidc", existing)
        {
        }

        public string Authority
        {
            get => GetProperty(nameof(Authority));
            set => SetProperty(nameof(Authority), value);
        }
        public string ResponseType
        {
            // Setting null removes the key, so the getter returns to id_token.
            get => GetProperty(nameof(ResponseType)) ?? "id_token";
            set => SetProperty(nameof(ResponseType), value);
        }
        public string ClientId
        {
            get => GetProperty(nameof(ClientId));
            set => SetProperty(nameof(ClientId), value);
        }
        public string ClientSecret
        {
            get => GetProperty(nameof(ClientSecret));
            set => SetProperty(nameof(ClientSecret), value);
        }
        public string Scope
        {
            get => GetProperty(nameof(Scope)) ?? "openid";
            set => SetProperty(nameof(Scope), value);
        }
        public bool GetClaimsFromUserInfoEndpoint
        {
            // Any stored value other than true, in any letter case, reads as false; only a missing
            // key gives the default true. Values are saved lowercase, for example false becomes
            // "false".
            get => GetProperty(nameof(GetClaimsFromUserInfoEndpoint))?.Equals("true", System.StringComparison.OrdinalIgnoreCase) ?? true;
            set => SetProperty(nameof(GetClaimsFromUserInfoEndpoint), value.ToString().ToLowerInvariant());
        }
        public bool UsePkce
        {
            get => GetProperty(nameof(UsePkce))?.Equals("true", System.StringComparison.OrdinalIgnoreCase) ?? true;
            set => SetProperty(nameof(UsePkce), value.ToString().ToLowerInvariant());
        }
    }
}
