/*
 * Holds an external identity provider's settings as a few fixed fields plus a string-keyed
 * Properties bag that subclasses read and write through GetProperty and SetProperty. One
 * constructor starts a new provider from a scheme and type; the other copies an existing provider
 * after checking that its type matches, which lets a general provider be reread as a typed
 * subclass.
 */
using System;
using System.Collections.Generic;
using GalviZa.Manager.BusinessLogic.Interfaces;

namespace GalviZa.Manager.BusinessLogic.Models.Duende
{
    public class IdentityProvider
    {
        public bool Enabled { get; set; } = true;
        public string Scheme { get; set; }
        public string DisplayName { get; set; }
        public string Type { get; set; }
        public Dictionary<string, string> Properties { get; set; } = new Dictionary<string, string>();
        public DateTime Created { get; set; }
        public DateTime? LastAccessed { get; set; }
        public bool NonEditable { get; set; }
        public DateTime? Updated { get; set; }

        /// <summary>
        /// Setting null removes the key rather than storing null, so GetProperty then returns null
        /// and typed getters fall back to their defaults.
        /// </summary>
        protected void SetProperty(string key, string value)
        {
            if (value == null)
            {
                Properties.Remove(key);
                return;
            }

            Properties[key] = value;
        }
        protected string GetProperty(string key)
        {
            // A missing key leaves value null instead of throwing.
            Properties.TryGetValue(key, out var value);
            return value;
        }

        public IdentityProvider(string scheme, string type)
        {
            var identifier = scheme;
            this.Scheme = identifier;

            var modelType = type;

            this.Type = modelType;
        }

        /// <summary>
        /// Properties is copied into a new dictionary so edits on the new object don't touch the
        /// existing one; Created, LastAccessed, NonEditable and Updated are not copied and keep
        /// their defaults.
        /// </summary>
        public IdentityProvider(string type, IdentityProvider existingIdp)
        {
            if (existingIdp.Type != type)
            {
                throw new ArgumentException($"Expected type of existing IdP to be '{type}', not '{existingIdp.Type}'");
            }


            this.Scheme = existingIdp.Scheme;

            this.DisplayName = existingIdp.DisplayName;
            this.Enabled = existingIdp.Enabled;
            this.Type = existingIdp.Type;
            this.Properties = new Dictionary<string,string>(existingIdp.Properties);
        }
    }
}
