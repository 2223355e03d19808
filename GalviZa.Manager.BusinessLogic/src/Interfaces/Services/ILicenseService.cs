using System.Threading.Tasks;
using GalviZa.Manager.BusinessLogic.Entities.Licensing;

namespace GalviZa.Manager.BusinessLogic.Interfaces.Services
{
    /// <summary>
    /// Licence checks for the application. Results are cached until RemoveFromCache is called.
    /// </summary>
    public interface ILicenseService
    {
        /// <summary>
        /// Verifies the license signature.
        /// </summary>
        /// <param name="licenseKey">The license key.</param>
        /// <returns></returns>
        LicenseEntity VerifyLicenseSignature(string licenseKey);

        /// <summary>
        /// Removes from cache.
        /// </summary>
        void RemoveFromCache();

        /// <summary>
        /// Determines whether [is within user quota].
        /// </summary>
        /// <returns></returns>
        bool IsWithinUserQuota();

        /// <summary>
        /// Determines whether [is within client quota].
        /// </summary>
        /// <returns></returns>
        Task<bool> IsWithinClientQuota();

        /// <summary>
        /// Gets and validates the license.
        /// </summary>
        /// <returns></returns>
        LicenseEntity GetAndValidateLicense();
    }
}
