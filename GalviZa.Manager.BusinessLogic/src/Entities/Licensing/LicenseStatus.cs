/*
 * A set of flags recording license validation results. Each check ORs in its own bit, so several
 * failures combine, and the named combinations below are those unions.
 */
using System;

namespace GalviZa.Manager.BusinessLogic.Entities.Licensing
{
    [Flags]
    public enum LicenseStatus
    {
        /// <summary>
        /// Bit 0 is unused, so 0 means no check has set anything. LicenseService assigns Valid only
        /// when the status is still 0 after all checks.
        /// </summary>
        Valid = 1 << 1,
        InvalidUserAmount = 1 << 2,
        InvalidAuthorityUrl = 1 << 3,
        InvalidClientsAmount= 1 << 4,
        InvalidExpiryDate = 1 << 5,
        InvalidCertificate = 1 << 6,

        /// <summary>
        /// Each combination equals the OR of its parts. For example, InvalidClientsAmount (16) |
        /// InvalidUserAmount (4) = 20, so a status built up with |= matches these names.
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
        InvalidExpiryDateClientsUsersAndAuthorityUrl = InvalidExpiryDate | InvalidClientsAmount | InvalidUserAmount | InvalidAuthorityUrl,
        InvalidExpiryDateClientsAndAuthorityUrl = InvalidExpiryDate | InvalidClientsAmount | InvalidAuthorityUrl
    }
}
