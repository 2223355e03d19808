using System.Threading.Tasks;

namespace GalviZa.Manager.BusinessLogic.Logic.Licensing
{
    /// <summary>
    /// VerifyLicenseKey returns AdminUiLicenseData rather than a bool, so callers inspect the data
    /// for validity.
    /// </summary>
    public interface IAdminUiLicenseValidator
    {
        /// <summary>
        ///     Verifies the license key then returns valid / invalid.
        /// </summary>
        Task<AdminUiLicenseData> VerifyLicenseKey(string licenseKey);

        /// <summary>
        ///     Gets whether starter mode app license consent is given.
        /// Returns True if given, false if not.
        /// </summary>
        Task<bool> IsStarterModeConsentGiven();
    }
}
