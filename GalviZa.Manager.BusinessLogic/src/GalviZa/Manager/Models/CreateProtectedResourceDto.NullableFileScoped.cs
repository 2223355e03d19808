/*
 * Input for creating a protected resource, with the name and display name required and the lists
 * defaulting to empty.
 */
using System.ComponentModel.DataAnnotations;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Logic.Services;

namespace GalviZa.Manager.Models;

public class CreateProtectedResourceDto
{
    /// <summary>
    /// With AllowEmptyStrings false, validation rejects null, empty and whitespace-only values.
    /// </summary>
    [Required(AllowEmptyStrings = false)]
    public string Name { get; set; } = null!;
    [Required(AllowEmptyStrings = false)]
    public string DisplayName { get; set; } = null!;
    public string? Description { get; set; }
    /// <summary>
    /// The lists start empty, so a request that omits them yields empty lists, not null.
    /// </summary>
    public List<string> AllowedClaims { get; set; } = new List<string>();

    [IgnorePropertyComparison]
    public List<CreateSecretDto> ResourceSecrets { get; set; } = new List<CreateSecretDto>();
}
