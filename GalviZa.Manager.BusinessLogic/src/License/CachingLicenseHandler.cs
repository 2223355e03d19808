/*
 * Wraps another license handler and caches its validation results in memory for just under a day,
 * keyed only by audience; Verify and Read pass straight through without caching.
 */
using System;
using Microsoft.Extensions.Caching.Memory;

namespace GalviZa.Manager.BusinessLogic.License;

internal class CachingLicenseHandler : ILicenseHandler
{
    /// <summary>
    /// 23 h 55 min, so a cached result expires slightly before a full day has passed.
    /// </summary>
    private static readonly TimeSpan CacheTimeout = new(23, 55, 0);

    private readonly ILicenseHandler toDecorate;
    private readonly IMemoryCache cache;

    internal CachingLicenseHandler(ILicenseHandler toDecorate, IMemoryCache cache)
    {
        this.toDecorate = toDecorate ?? throw new ArgumentNullException(nameof(toDecorate));
        this.cache = cache ?? throw new ArgumentNullException(nameof(cache));
    }

    /// <summary>
    /// Default wiring: a LicenseHandler plus a new MemoryCache owned by this instance.
    /// </summary>
    internal CachingLicenseHandler()
        : this(new LicenseHandler(), new MemoryCache(new MemoryCacheOptions()))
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
    /// The key is the audience alone, so a later call for the same audience returns the cached
    /// result until it expires, even with a different license string or licensee. An exception from
    /// the wrapped call skips the Set, so a failing license is checked again on every call.
    /// </summary>
    private LicenseData Validate(LicenseAudience audience, Func<LicenseData> callDecorated)
    {
        if (cache.TryGetValue(audience, out LicenseData license))
        {
            return license;
        }
        else
        {
            license = callDecorated();
            cache.Set(audience, license, CacheTimeout);

            return license;
        }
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
