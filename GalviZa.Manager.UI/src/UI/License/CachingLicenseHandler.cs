/*
 * Wraps another license handler and caches its validation results in memory for just under a day.
 * Verify and Read pass straight through uncached.
 */
using Microsoft.Extensions.Caching.Memory;
using System;

namespace GalviZa.Manager.UI.License;

internal class CachingLicenseHandler : ILicenseHandler
{
    private readonly ILicenseHandler toDecorate;

    private readonly IMemoryCache cache;

    /// <summary>
    /// An absolute expiry of 23 hours 55 minutes from when the entry is stored.
    /// </summary>
    private static readonly TimeSpan CacheTimeout = new(23, 55, 0);

    internal CachingLicenseHandler(ILicenseHandler toDecorate, IMemoryCache cache)
    {
        this.toDecorate = toDecorate ?? throw new ArgumentNullException(nameof(toDecorate));
        this.cache = cache ?? throw new ArgumentNullException(nameof(cache));
    }

    /// <summary>
    /// Default wiring: a real LicenseHandler over a private memory cache that no other code shares.
    /// </summary>
    internal CachingLicenseHandler() : this(new LicenseHandler(), new MemoryCache(new MemoryCacheOptions()))
    {
    }

    public LicenseData ValidateAdminUI(string license)
    {
        return Validate(LicenseAudience.AdminUI, () => toDecorate.ValidateAdminUI(license));
    }

    public LicenseData Validate(string license, string licensee, LicenseAudience audience)
    {
        return Validate(audience, () => toDecorate.Validate(license, licensee, audience));
    }

    /// <summary>
    /// The cache key is the audience alone, so a later call for the same audience with a different
    /// license or licensee returns the cached result until it expires.
    /// </summary>
    private LicenseData Validate(LicenseAudience audience, Func<LicenseData> callDecorated)
    {
        if (cache.TryGetValue(audience, out LicenseData value))
        {
            return value;
        }

        // If the decorated call throws, nothing is stored and the next call validates again.
        value = callDecorated();

        cache.Set(audience, value, CacheTimeout);

        return value;
    }

    public bool Verify(string license)
    {
        return toDecorate.Verify(license);
    }

    public LicenseData Read(string license)
    {
        return toDecorate.Read(license);
    }
}
