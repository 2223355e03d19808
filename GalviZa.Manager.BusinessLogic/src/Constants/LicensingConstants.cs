/*
 * Holds the text pieces for license validation log messages. Pieces ending in a colon and space
 * have a value written after them. The quota templates take the licensed maximum as {0} and the
 * database count as {1} through string.Format. LicenseService writes the same wording as inline
 * literals, so editing a constant here does not change those messages.
 */
namespace GalviZa.Manager.BusinessLogic.Constants
{
    public static class LicensingConstants
    {
        #region Log messages

        /// <summary>
        /// Ends with a space so the expiry date can follow directly.
        /// </summary>
        public const string LicensingHardExpiryDatePassed = "License hard expiry date has passed. License expired on: ";

        public const string LicensingReleaseExpiryDatePassed = "License release date expiration has passed. License release date expired on: ";

        public const string InvalidCertificate = "License certificate was not successfully validated by the public key. ";

        public const string InvalidLicenseReason = "License invalid reason: ";

        public const string InvalidLicense = "License invalid. ";

        public const string ValidLicense = "License valid. ";

        public const string LicenseKey = "License key: ";

        public const string LicenseType = "License type: ";

        public const string CertificatePath = "Certificate Path is: ";

        /// <summary>
        /// Example: a maximum of 10 with 12 stored users reads "Maximum number of users allowed are
        /// 10 and there are 12 users in the database".
        /// </summary>
        public const string LicensingInvalidUserAmount = "Invalid number of users for this license. Maximum number of users allowed are {0} and there are {1} users in the database";

        public const string LicensingValidUserAmount = "Valid number of users for this license. Maximum number of users allowed are {0} and there are {1} users in the database";


        #endregion

        #region Log statuses

        public const string InvalidAuthorityUrl = "Authority URL is invalid for this license type.";

        public const string LicensingInvalidClientAmount = "Invalid number of clients for this license. Maximum number of clients allowed are {0} and there are {1} clients in the database";

        public const string LicensingValidClientAmount = "Valid number of clients for this license. Maximum number of clients allowed are {0} and there are {1} clients in the database";


        #endregion
    }

}
