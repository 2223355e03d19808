using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.Extensions.Caching.Distributed;
using Microsoft.Extensions.Options;

namespace Cydetra.Saml.DuendeIdentityServer.Services;

/// <summary>
/// The distributed cache, but an entry stored without an expiry lives as long as the identity
/// server's sign-in cookie: so what is kept for a session (SAML session data) goes with it.
/// </summary>
public class IdentityServerAuthenticationExpirationAwareDistributedCache : IDistributedCache
{
    private readonly IDistributedCache inner;
    private readonly IAuthenticationSchemeProvider schemes;
    private readonly IOptionsMonitor<CookieAuthenticationOptions> cookieOptions;

    public IdentityServerAuthenticationExpirationAwareDistributedCache(IDistributedCache inner, IAuthenticationSchemeProvider schemes, IOptionsMonitor<CookieAuthenticationOptions> cookieOptions)
    {
        this.inner = inner ?? throw new ArgumentNullException(nameof(inner));
        this.schemes = schemes ?? throw new ArgumentNullException(nameof(schemes));
        this.cookieOptions = cookieOptions ?? throw new ArgumentNullException(nameof(cookieOptions));
    }

    public byte[] Get(string key) => inner.Get(key);

    public Task<byte[]> GetAsync(string key, CancellationToken token = default) => inner.GetAsync(key, token);

    public void Refresh(string key) => inner.Refresh(key);

    public Task RefreshAsync(string key, CancellationToken token = default) => inner.RefreshAsync(key, token);

    public void Remove(string key) => inner.Remove(key);

    public Task RemoveAsync(string key, CancellationToken token = default) => inner.RemoveAsync(key, token);

    /// <summary>
    /// The synchronous interface blocks on the asynchronous lookup of the default scheme.
    /// </summary>
    public void Set(string key, byte[] value, DistributedCacheEntryOptions options) =>
        inner.Set(key, value, WithExpiration(options).GetAwaiter().GetResult());

    public async Task SetAsync(string key, byte[] value, DistributedCacheEntryOptions options, CancellationToken token = default) =>
        await inner.SetAsync(key, value, await WithExpiration(options), token);

    private async Task<DistributedCacheEntryOptions> WithExpiration(DistributedCacheEntryOptions options)
    {
        // Null options are handled like options with nothing set, so they also get the cookie
        // lifetime.
        options ??= new DistributedCacheEntryOptions();
        // An expiry the caller chose always wins. The cookie lifetime fills in only when none of
        // the three is set.
        if (options.AbsoluteExpiration != null || options.AbsoluteExpirationRelativeToNow != null || options.SlidingExpiration != null)
        {
            return options;
        }

        // The identity server signs users in with the default authentication scheme's cookie.
        var scheme = await schemes.GetDefaultAuthenticateSchemeAsync();
        // With no default scheme, or one not handled by cookies, the entry is stored without
        // expiry.
        if (scheme != null && typeof(CookieAuthenticationHandler).IsAssignableFrom(scheme.HandlerType))
        {
            // Writes onto the caller's options object. A cookie lifetime of 14 days gives the
            // entry 14 days from now.
            options.AbsoluteExpirationRelativeToNow = cookieOptions.Get(scheme.Name).ExpireTimeSpan;
        }

        return options;
    }
}
