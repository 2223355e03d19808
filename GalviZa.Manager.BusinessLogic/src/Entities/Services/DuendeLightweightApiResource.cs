/*
 * Lightweight API resource seeded with a fresh Duende ApiResource's name, display name and
 * description, with an empty Id and IsApiResource set to false.
 */
using Duende.IdentityServer.Models;

namespace GalviZa.Manager.BusinessLogic.Entities.Services;

public class DuendeLightweightApiResource: LightweightApiResource
{
    
    public DuendeLightweightApiResource()
    {
        var ir = new global::Duende.IdentityServer.Models.ApiResource() ;
        Id = string.Empty;
        Name = ir.Name ;
        DisplayName = ir.DisplayName ;
        Description = ir.Description ;
        IsApiResource = false;
    }
    
}
