/*
 * Wraps another license handler and keeps its validation results in a memory cache for just under
 * a day; verification and reading pass straight through. A validation that throws is never stored,
 * so the next call tries the wrapped handler again.
 */
using Microsoft.Extensions.Caching.Memory;
using System;

namespace GalviZa.Manager.UI.Duende.License
{
    internal class CachingLicenseHandler : ILicenseHandler
    {
        private readonly ILicenseHandler toDecorate;
        private readonly IMemoryCache cache;
        private static readonly TimeSpan CacheTimeout = new TimeSpan(23, 55, 00);

        internal CachingLicenseHandler(ILicenseHandler toDecorate, IMemoryCache cache)
        {
            this.toDecorate = toDecorate ?? throw new ArgumentNullException(nameof(toDecorate));
            this.cache = cache ?? throw new ArgumentNullException(nameof(cache));
        }

        /// <summary>
        /// Each instance built this way owns a private cache, so results are shared only while the
        /// same instance is reused.
        /// </summary>
        internal CachingLicenseHandler() : this(new LicenseHandler(), new MemoryCache(new MemoryCacheOptions { }))
        {
        }

        public LicenseData ValidateAdminUI(string license)
        {
            return this.Validate(LicenseAudience.AdminUI, () => toDecorate.ValidateAdminUI(license));
        }

        public LicenseData Validate(string license, string licensee, LicenseAudience audience)
        {
            return this.Validate(audience, () => toDecorate.Validate(license, licensee, audience));
        }

        private LicenseData Validate(LicenseAudience audience, Func<LicenseData> callDecorated)
        {
            // The cache key is the audience alone, so a hit ignores the license and licensee
            // arguments: within the timeout, a later call for the same audience returns the stored
            // result without checking them again.
            if (cache.TryGetValue(audience, out LicenseData licenseData))
            {
                return licenseData;
            }
            else
            {
                licenseData = callDecorated();
                cache.Set(audience, licenseData, CacheTimeout);
                return licenseData;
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
}
