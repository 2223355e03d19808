/*
 * Extends the app's ApiResource by seeding its properties from a freshly built Duende ApiResource,
 * and adds RequireResourceIndicator, which ToDtoExtended copies onto the outgoing DTO.
 */
using Duende.IdentityServer.Models;
using GalviZa.Manager.Models;

namespace GalviZa.Manager.BusinessLogic.Entities.Services;

public class DuendeApiResource : ApiResource
{
    public DuendeApiResource() : base()
    {
        // The new Duende model supplies default values; secrets are rebuilt as new Secret objects
        // with the same four fields, while UserClaims, Scopes and Properties are assigned
        // directly.
        var ir = new global::Duende.IdentityServer.Models.ApiResource();
        this.Name = ir.Name;
        this.DisplayName = ir.DisplayName;
        this.Enabled = ir.Enabled;
        this.Description = ir.Description;
        this.RequireResourceIndicator = ir.RequireResourceIndicator;
        this.UserClaims = ir.UserClaims;
        this.Scopes = ir.Scopes;
        this.AllowedAccessTokenSigningAlgorithms = ir.AllowedAccessTokenSigningAlgorithms;
        this.ApiSecrets = ir.ApiSecrets.Select(x => new Secret()
        {
            Type = x.Type,
            Value = x.Value,
            Description = x.Description,
            Expiration = x.Expiration
        }).ToList();
        this.Properties = ir.Properties;
    }

    public bool RequireResourceIndicator { get; set; }

    protected override ProtectedResourceDto ToDtoExtended(ProtectedResourceDto dto)
    {
        // Sets the one extra field and returns the same DTO instance it was given.
        dto.RequireResourceIndicator = RequireResourceIndicator;
        return dto;
    }
}
