/*
 * Role with an id, name, description and reserved flag, exposed as a "role" authorization resource
 * identified by its Name rather than its Id. The parameterless constructor accepts anything, while
 * the others reject null or whitespace arguments.
 */
using System;
using GalviZa.Manager.BusinessLogic.Interfaces;


namespace GalviZa.Manager.BusinessLogic.Entities.Services
{
    public class Role : IAuthorizationResource
    {
        public Role()
        {
        }

        /// <summary>
        /// Throws ArgumentException for null, empty or whitespace-only names such as "  ".
        /// </summary>
        public Role(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(name));

            Name = name;
        }

        public Role(string name, string description)
        {
            if (string.IsNullOrWhiteSpace(name))
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(name));

            if (string.IsNullOrWhiteSpace(description))
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(description));
            
            Name = name;
            Description = description;
        }
        
        /// <summary>
        /// Gets a fresh GUID string for each instance, independent of the name.
        /// </summary>
        public string Id { get; set; } = Guid.NewGuid().ToString();
        public string Name { get; set; }
        public string Description { get; set; }
        public bool Reserved { get; set; }


        public string ResourceType => "role";
        public string ResourceIdentifier => Name;
    }
}
