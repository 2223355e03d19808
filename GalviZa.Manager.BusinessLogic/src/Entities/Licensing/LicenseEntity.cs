/*
 * Holds the fields parsed from a decoded license string, together with the status that validation
 * writes back.
 */
using System;

namespace GalviZa.Manager.BusinessLogic.Entities.Licensing
{
    public class LicenseEntity
    {
        public string AuthorityURL { get; set; }

        /// <summary>
        /// Null when the license's client field was empty, which marks the license as having
        /// unlimited clients.
        /// </summary>
        public int? MaxClients { get; set; }

        public int? MaxUsers { get; set; }

        public DateTime HardExpiryDate { get; set; }

        public string Signature { get; set; }

        public LicenseStatus LicenseStatus { get; set; }

        public LicenseType LicenseType { get; set; }
    }
}
