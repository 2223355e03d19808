/*
 * Base for compact scope summaries that convert to ScopesLightWeightDto and expose a fixed
 * resource type and a name-based identifier.
 */
using System.Collections.Generic;
using GalviZa.Manager.BusinessLogic.Shared.Models;
using GalviZa.Manager.Models;

namespace GalviZa.Manager.BusinessLogic.Entities.Services;

public abstract class LightweightScope
{
    public int Id { get; set; }
    public string Name { get; set; }
    public string? DisplayName { get; set; }
    public string? Description { get; set; }
    public bool Enabled { get; set; }
    
    public List<DuendeLightweightApiResource>? ApiResources { get; set; }
    public List<DuendeLightweightClient>? Clients { get; set; }

    /// <summary>
    /// Copies the scope fields and attaches the paged API resources and clients passed in. The
    /// ApiResources and Clients properties here are not used, and omitted arguments leave those DTO
    /// fields null.
    /// </summary>
    public ScopesLightWeightDto ToDto(PagedResult<DuendeLightweightApiResource>? apiResources = null, PagedResult<DuendeLightweightClient>? clients = null)
    {
        return new ScopesLightWeightDto()
        {
            Id = Id,
            Name = Name,
            DisplayName = DisplayName,
            Description = Description,
            Enabled = Enabled,
            ApiResources = apiResources,
            Clients = clients
        };
    }

    /// <summary>
    /// Constant type tag; the identifier below is simply Name.
    /// </summary>
    public string ResourceType => "scope";
    public string ResourceIdentifier => Name;
}
