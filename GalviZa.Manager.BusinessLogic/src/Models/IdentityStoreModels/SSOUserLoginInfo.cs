/*
 * Carries one external login: the provider name, the provider's key and a display name.
 */
using Cydetra.CustomIdentity.Interfaces;

namespace GalviZa.Manager.BusinessLogic.Models.IdentityStoreModels
{
    public class SSOUserLoginInfo : ISSOUserLoginInfo
    {
        public SSOUserLoginInfo(string loginProvider, string providerKey, string displayName)
        {
            // All three values are set here and stay writable afterwards; displayName is stored as
            // ProviderDisplayName.
            LoginProvider = loginProvider;
            ProviderKey = providerKey;
            ProviderDisplayName = displayName;
        }
        public string LoginProvider { get; set; }
        public string ProviderKey { get; set; }
        public string ProviderDisplayName { get; set; }
    }
}
