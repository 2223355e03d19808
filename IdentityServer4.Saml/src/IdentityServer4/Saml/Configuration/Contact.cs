/*
 * Describes one contact person, with name, company, contact type and lists of email addresses and
 * phone numbers.
 */
using System.Collections.Generic;
using Cydetra.IdentityModel.Metadata;

namespace IdentityServer4.Saml.Configuration
{
    public class Contact
    {
        /// <summary>
        /// Both lists start empty rather than null, so callers can add entries without creating the
        /// list first.
        /// </summary>
        public List<string> EmailAddresses { get; set; } = new List<string>();

        public string GivenName { get; set; }

        public List<string> TelephoneNumbers { get; set; } = new List<string>();

        public string Surname { get; set; }

        public string Company { get; set; }

        public ContactType Type { get; set; }
    }
}
