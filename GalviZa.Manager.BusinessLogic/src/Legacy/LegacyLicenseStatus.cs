/*
 * Legacy license status as bit flags: each single failure is its own bit, and each combined member
 * is the bitwise OR of those bits.
 */
namespace GalviZa.Manager.BusinessLogic.Legacy
{
    [Flags]
    public enum LegacyLicenseStatus
    {
        Valid = 1 << 1,
        InvalidUserAmount = 1 << 2,
        InvalidAuthorityUrl = 1 << 3,
        InvalidClientsAmount = 1 << 4,
        InvalidExpiryDate = 1 << 5,
        InvalidCertificate = 1 << 6,
        /// <summary>
        /// Example: InvalidClientsAmount (16) | InvalidUserAmount (4) = 20, so a HasFlag check for
        /// either bit succeeds on this value.
        /// </summary>
        InvalidClientsAndUsers = InvalidClientsAmount | InvalidUserAmount,
        InvalidClientsAndAuthorityUrl = InvalidClientsAmount | InvalidAuthorityUrl,
        InvalidUsersAndAuthorityUrl = InvalidUserAmount | InvalidAuthorityUrl,
        InvalidClientsUsersAndAuthorityUrl = InvalidClientsAmount | InvalidUserAmount | InvalidAuthorityUrl,
        InvalidExpiryDateAndAuthorityUrl = InvalidExpiryDate | InvalidAuthorityUrl,
        InvalidExpiryDateUsersAndAuthorityUrl = InvalidExpiryDate | InvalidUserAmount | InvalidAuthorityUrl,
        InvalidExpiryDateAndUsers = InvalidExpiryDate | InvalidUserAmount,
        InvalidExpiryDateAndClients = InvalidExpiryDate | InvalidClientsAmount,
        InvalidExpiryDateClientsAndUsers = InvalidExpiryDate | InvalidClientsAmount | InvalidUserAmount,
        /// <summary>
        /// All four combined failure bits give 32 | 16 | 4 | 8 = 60; InvalidCertificate (64) is in
        /// no combined member.
        /// </summary>
        InvalidExpiryDateClientsUsersAndAuthorityUrl = InvalidExpiryDate | InvalidClientsAmount | InvalidUserAmount | InvalidAuthorityUrl,
        InvalidExpiryDateClientsAndAuthorityUrl = InvalidExpiryDate | InvalidClientsAmount | InvalidAuthorityUrl,
    }
}
