/*
 * Contract for turning incoming model DTOs into service-layer entities. ToService is overloaded,
 * so the compile-time DTO type picks which conversion runs.
 */
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.Models;

namespace GalviZa.Manager.Mappers
{
    public interface IDtoMappers
    {
        IdentityResource ToService(CreateIdentityResourceDto dto);
        IdentityResource ToService(IdentityResourceDto dto);
        Client ToService(ClientDto dto);
        ApiResource ToService(ProtectedResourceDto dto);
        ApiResource ToService(CreateProtectedResourceDto dto);
        Scope ToService(ScopeDto dto);
    }
}
