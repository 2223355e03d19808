/*
 * Identity resource entity seeded from a new Duende EntityFramework IdentityResource entity rather
 * than the model type. User claims are flattened to their type strings and properties to a
 * key-to-value dictionary. A null collection on the entity leaves the matching property null.
 */
using System.Linq;
using GalviZa.Manager.BusinessLogic.Logic.Mappers.IdentityServerDuendeMappers;

namespace GalviZa.Manager.BusinessLogic.Entities.Services;

public class DuendeIdentityResource : IdentityResource
{
    public DuendeIdentityResource()
    {
        var ir = new global::Duende.IdentityServer.EntityFramework.Entities.IdentityResource() ;

        Enabled = ir.Enabled;
        Name = ir.Name ;
        DisplayName = ir.DisplayName;
        Description = ir.Description ;
        Required = ir.Required;
        Emphasize = ir.Emphasize ;
        ShowInDiscoveryDocument = ir.ShowInDiscoveryDocument ;
        UserClaims = ir.UserClaims?.Select(x => x.Type).ToList();
        Properties = ir.Properties?.ToDictionary(x => x.Key, x => x.Value);
        NonEditable = ir.NonEditable;
    }
}
