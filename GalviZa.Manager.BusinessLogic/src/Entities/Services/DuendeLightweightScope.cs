/*
 * Lightweight scope seeded with a fresh Duende ApiScope's name, display name and description; Id
 * and Enabled keep their defaults of 0 and false.
 */
using GalviZa.Manager.BusinessLogic.Interfaces;
using Duende.IdentityServer.Models;

namespace GalviZa.Manager.BusinessLogic.Entities.Services;

public class DuendeLightweightScope: LightweightScope, IAuthorizationResource
{
   
        
    public DuendeLightweightScope()
    {
        var s = new ApiScope() ;

        Name = s.Name;
        DisplayName = s.DisplayName;
        Description = s.Description;

    }
}
