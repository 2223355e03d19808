/*
 * Shared constants for bulk user creation: claim type names, CSV result column headers and a cap
 * on how many users are created.
 */
namespace GalviZa.Manager.UI.Controllers.BulkUserCreation
{
    public static class BulkUserCreationConstants
    {
        /**
         * Claims
         */
        public const string UsernameClaimType = "username";
        public const string EmailClaimType = "email";
        /// <summary>
        /// given_name and family_name are the standard OpenID Connect claim names for first and
        /// last name.
        /// </summary>
        public const string FirstNameClaimType = "given_name";
        public const string LastNameClaimType = "family_name";
        public const string RoleClaimType = "role";

        /**
         * CSV Results Table Column Headers
         */
        public const string CsvUserCreatedColumnHeader = "User Created";
        /// <summary>
        /// Column header in the results CSV for the confirmation-email outcome.
        /// </summary>
        public const string CsvUserConfirmationEmailSentColumnHeader = "Confirmation Email Sent";

        /**
         * Generic
         */
        public const int UserCreationLimit = 10000;
    }
}
