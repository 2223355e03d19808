/*
 * Converts between the Duende EntityFramework identity provider entity and the local
 * IdentityProvider model, where Properties is a JSON string on the entity and a dictionary on the
 * model. ToModel parses that JSON and ToEntity serializes it back, while the other fields are
 * copied one to one.
 */
using System.Text.Json;
using GalviZa.Manager.BusinessLogic.Interfaces;
using Duende.IdentityServer.EntityFramework.Entities;
using IdentityServerIdentityProvider = Duende.IdentityServer.EntityFramework.Entities.IdentityProvider;

namespace GalviZa.Manager.BusinessLogic.Models.Duende
{
    public static class IdentityProviderMappers
    {
        public static IdentityProvider ToModel(this IdentityServerIdentityProvider entity)
        {

            var properties = new System.Collections.Generic.Dictionary<string, string>();
            // A null, empty or whitespace Properties string yields an empty dictionary instead of
            // a parse error; non-blank text must be a JSON object of string values or
            // deserialization throws.
            if(!string.IsNullOrWhiteSpace(entity.Properties))
            {
                properties = JsonSerializer.Deserialize<System.Collections.Generic.Dictionary<string, string>>(entity.Properties);
            }

            // The result is always the base IdentityProvider type, even for oidc entries; a typed
            // view can be made by passing it to the OidcIdentityProvider copy constructor.
            return new IdentityProvider(entity.Scheme, entity.Type)
            {
                DisplayName = entity.DisplayName,
                Enabled = entity.Enabled,
                Properties = properties,
                Created = entity.Created,
                LastAccessed = entity.LastAccessed,
                NonEditable = entity.NonEditable,
                Updated = entity.Updated
            };
        }

        /// <summary>
        /// Properties is always serialized, so an empty dictionary is stored as {} rather than left
        /// blank.
        /// </summary>
        public static IdentityServerIdentityProvider ToEntity(this IdentityProvider model)
        {
            return new IdentityServerIdentityProvider
            {
                Scheme = model.Scheme,
                DisplayName = model.DisplayName,
                Enabled = model.Enabled,
                Type = model.Type,
                Properties = JsonSerializer.Serialize(model.Properties),
                Created = model.Created,
                LastAccessed = model.LastAccessed,
                NonEditable = model.NonEditable,
                Updated = model.Updated
            };
        }

    }
}
