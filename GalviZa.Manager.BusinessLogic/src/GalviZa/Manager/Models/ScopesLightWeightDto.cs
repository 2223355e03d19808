using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Shared.Models;

namespace GalviZa.Manager.Models
{
    /// <summary>
    /// A scope with a page of the protected resources and a page of the clients that use it.
    /// </summary>
    public class ScopesLightWeightDto
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public bool Enabled { get; set; }
        public PagedResult<DuendeLightweightApiResource> ApiResources { get; set; }
        public PagedResult<DuendeLightweightClient> Clients { get; set; }
    }
}
