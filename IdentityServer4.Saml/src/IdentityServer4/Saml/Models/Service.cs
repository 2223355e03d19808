/*
 * Describes one SAML endpoint by binding and location, with an index and a default flag. The
 * four-argument constructor defaults to index 0 and not default.
 */
namespace IdentityServer4.Saml.Models
{
    public class Service
    {
        public Service()
        {
        }

        public Service(string binding, string location, int index = 0, bool isDefault = false)
        {
            Binding = binding;
            Location = location;
            Index = index;
            IsDefault = isDefault;
        }

        public string Binding { get; set; }
        public string Location { get; set; }
        public int Index { get; set; }
        public bool IsDefault { get; set; }
    }
}
