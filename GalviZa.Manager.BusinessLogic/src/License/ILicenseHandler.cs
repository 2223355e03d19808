namespace GalviZa.Manager.BusinessLogic.License;

/// <summary>
/// Handles license validation and reading.
/// </summary>
internal interface ILicenseHandler
{
    /// <summary>
    /// Validates the specified AdminUI license.
    /// </summary>
    /// <param name="license">The license.</param>
    /// <returns><see cref="LicenseData"/></returns>
    LicenseData ValidateAdminUI(string license);

    /// <summary>
    /// Validates the specified licence.
    /// </summary>
    /// <param name="licence">The licence.</param>
    /// <param name="licensee">The licensee.</param>
    /// <param name="audience">The audience.</param>
    /// <returns>The license data.</returns>
    LicenseData Validate(string licence, string licensee, LicenseAudience audience);

    /// <summary>
    /// Verifies the specified license.
    /// </summary>
    /// <param name="license">The license.</param>
    /// <returns><c>true</c> if the license is valid; otherwise, <c>false</c>.</returns>
    bool Verify(string license);

    /// <summary>
    /// Reads the specified license.
    /// </summary>
    /// <param name="license">The license.</param>
    /// <returns>The license data.</returns>
    LicenseData Read(string license);
}
