/*
 * Resource type names, which IAuthorizationResource says its ResourceType returns. Most are
 * camelCase literals, but the last two use nameof and are PascalCase, so a case-sensitive
 * comparison must use them exactly as written.
 */
namespace GalviZa.Manager.BusinessLogic.Constants
{
    public static class AuthorizationResourceTypes
    {
        public const string Client = "client";
        public const string Api = "api";
        public const string ProtectedResource = "protectedResource";
        public const string Scope = "scope";
        public const string IdentityResource = "identityResource";
        public const string User = "user";
        public const string ClaimType = "claimType";
        public const string Role = "role";
        public const string ImportExportModel = "importExportModel";
        public const string WebhookConfiguration = "webhookConfiguration";
        public const string AccessPolicy = "accessPolicy";
        public const string Audit = "audit";
        public const string SigningKey = "signingKey";
        public const string UserClaim = "userClaim";
        public const string LicenseData = "licenseData";
        public const string UiConfiguration = "uiConfiguration";
        public const string Permissions = "permissions";
        public const string ServerSideSession = "serverSideSession";
        /// <summary>
        /// nameof yields "DynamicAuthentication", starting with a capital letter, unlike the
        /// camelCase literals above.
        /// </summary>
        public const string DynamicAuthentication = nameof(DynamicAuthentication);
        public const string StarterModeConsent = nameof(StarterModeConsent);
    }
}
