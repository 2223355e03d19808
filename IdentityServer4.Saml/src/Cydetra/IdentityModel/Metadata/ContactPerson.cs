/*
 * Metadata contact record. The email and telephone lists start empty and have no setters, so
 * entries are added in place. The parameterless constructor leaves Type at its enum default.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Cydetra.IdentityModel.Metadata
{
    public class ContactPerson
    {
        public ContactPerson()
        {
        }

        public ContactPerson(ContactType type)
        {
            this.Type = type;
        }

        public ContactType Type { get; set; }
        
        public ICollection<string> EmailAddresses { get; } = new Collection<string>();
        
        public string Company { get; set; }
        
        public string GivenName { get; set; }
        
        public string Surname { get; set; }
        
        public ICollection<string> TelephoneNumbers { get; } = new Collection<string>();
    }
}
