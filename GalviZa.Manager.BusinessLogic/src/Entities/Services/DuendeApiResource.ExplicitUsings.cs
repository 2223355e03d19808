/*
 * API resource entity whose defaults come from a newly constructed Duende ApiResource model. Its
 * secrets are rebuilt as local Secret objects that carry type, value, description and expiration.
 * It adds RequireResourceIndicator, which ToDtoExtended writes onto the resource DTO.
 */
using System.Linq;
using GalviZa.Manager.Models;
using Duende.IdentityServer.Models;

namespace GalviZa.Manager.BusinessLogic.Entities.Services;

public class DuendeApiResource : ApiResource
{
    public DuendeApiResource()
    {
        var ir = new global::Duende.IdentityServer.Models.ApiResource();
        Name = ir.Name;
        DisplayName = ir.DisplayName;
        Enabled = ir.Enabled;
        Description = ir.Description;
        RequireResourceIndicator = ir.RequireResourceIndicator;
        UserClaims = ir.UserClaims;
        Scopes = ir.Scopes;
        AllowedAccessTokenSigningAlgorithms = ir.AllowedAccessTokenSigningAlgorithms;
        ApiSecrets = ir.ApiSecrets.Select(x => new Secret()
        {
            Type = x.Type, Value = x.Value, Description = x.Description, Expiration = x.Expiration
        }).ToList();
        Properties = ir.Properties;
    }
    

    public bool RequireResourceIndicator { get; set; }

    /// <summary>
    /// Adds the resource-indicator flag to the DTO it is given and returns that same object.
    /// </summary>
    protected override ProtectedResourceDto ToDtoExtended(ProtectedResourceDto dto)
    {
        dto.RequireResourceIndicator = this.RequireResourceIndicator;
        return dto;
    }
}
