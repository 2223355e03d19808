/*
 * Converts between DynamicAuthenticationDto, whose type-specific options travel as one JSON
 * string, and DynamicAuthenticationModel, whose options are typed objects. ToModel picks the JSON
 * target type from the DTO's Type, and ToDto picks which options object to serialize the same way.
 * Any type other than OIDC or SAML throws DynamicAuthenticationTypeNotFoundException. The DTO
 * exposes itself through IAuthorizationResource as a 'DynamicAuthentication' resource keyed by
 * scheme.
 */
using Duende.IdentityServer.Models;
using GalviZa.Manager.BusinessLogic.Constants;
using GalviZa.Manager.BusinessLogic.Interfaces;
using System;
using System.Text.Json;

namespace AdminUI.Features.DynamicAuthentication
{
    public static class DynamicAuthDtoModelExtensions
    {
        public static DynamicAuthenticationModel ToModel(this DynamicAuthenticationDto dto)
        {
            DuendeOidcOptions oidcOptions;
            SamlOptions samlOptions;
            if (dto.Type == DynamicAuthenticationType.OIDC)
            {
                // OIDC JSON is read as OidcOptions and stored in a DuendeOidcOptions variable, so
                // the model keeps the OidcOptions instance with its extra fields such as Resource.
                var oidcOptionsAdminUI = JsonSerializer.Deserialize<OidcOptions>(dto.Options, JsonOptions.DeSerializerOptions);
                // A blank Resource is turned into null, e.g. '  ' becomes null.
                if (string.IsNullOrWhiteSpace(oidcOptionsAdminUI.Resource))
                {
                    oidcOptionsAdminUI.Resource = null;
                }

                oidcOptions = oidcOptionsAdminUI;
                samlOptions = null;
            }
            else if (dto.Type == DynamicAuthenticationType.SAML)
            {
                // SAML JSON is read straight into SamlOptions; the OIDC slot stays null.
                samlOptions = JsonSerializer.Deserialize<SamlOptions>(dto.Options, JsonOptions.DeSerializerOptions);
                oidcOptions = null;
            }
            else
            {
                throw new DynamicAuthenticationTypeNotFoundException();
            }

            return new DynamicAuthenticationModel()
            {
                Scheme = dto.Scheme,
                Type = dto.Type,
                DisplayName = dto.DisplayName,
                Enabled = dto.Enabled,
                NonEditable = dto.NonEditable,
                OidcOptions = oidcOptions,
                SamlOptions = samlOptions
            };
        }

        public static DynamicAuthenticationDto ToDto(this DynamicAuthenticationModel model)
        {
            string serializerOptions;

            if (model.Type == DynamicAuthenticationType.OIDC)
            {
                if (model.OidcOptions is null)
                {
                    throw new DynamicAuthenticationOptionsEmptyException("OidcOptions empty");
                }
                // The check is on the exact runtime type. An OidcOptions instance is serialized
                // with all its fields; anything else goes through Serialize<DuendeOidcOptions> and
                // writes only the base properties.
                if (model.OidcOptions.GetType() == typeof(OidcOptions))
                {

                    serializerOptions = JsonSerializer.Serialize(model.OidcOptions as OidcOptions, JsonOptions.SerializerOptions);
                }
                else
                {

                    serializerOptions = JsonSerializer.Serialize(model.OidcOptions as DuendeOidcOptions, JsonOptions.SerializerOptions);
                }

            }
            else if (model.Type == DynamicAuthenticationType.SAML)
            {
                if (model.SamlOptions is null)
                {
                    throw new DynamicAuthenticationOptionsEmptyException("SamlOptions empty");
                }
                serializerOptions = JsonSerializer.Serialize(model.SamlOptions as SamlOptions, JsonOptions.SerializerOptions);
            }
            else
            {
                throw new DynamicAuthenticationTypeNotFoundException();
            }
            return new DynamicAuthenticationDto()
            {
                Scheme = model.Scheme,
                Type = model.Type,
                DisplayName = model.DisplayName,
                NonEditable = model.NonEditable,
                Enabled = model.Enabled,
                Options = serializerOptions
            };
        }




    }


    /// <summary>
    /// Transport form of a provider: Options holds the type-specific settings as JSON, to be read
    /// according to Type.
    /// </summary>
    public class DynamicAuthenticationDto : IAuthorizationResource
    {
       
        public string Scheme { get; set; }
        
        public DynamicAuthenticationType Type { get; set; }
        public string DisplayName { get; set; }
       
        public bool NonEditable { get; set; }
       
        public string Options { get; set; }
        /// <summary>
        /// ResourceType is constant and ResourceIdentifier is the scheme, so a provider is
        /// identified as a resource by its scheme.
        /// </summary>
        public string ResourceType => "DynamicAuthentication";
        public string ResourceIdentifier => Scheme;

        /// <summary>
        /// Enabled is true unless set otherwise.
        /// </summary>
        public bool Enabled { get; set; } = true;

        
    }
}
