/*
 * Input model for creating a protected resource. Name and DisplayName are required and reject
 * empty strings under data-annotation validation. The claim and secret lists start empty rather
 * than null, and ResourceSecrets carries IgnorePropertyComparison.
 */
using System.ComponentModel.DataAnnotations;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Logic.Services;

namespace GalviZa.Manager.Models
{
    public class CreateProtectedResourceDto
    {
        [Required(AllowEmptyStrings = false)]
        public string Name { get; set; } = null!;

        [Required(AllowEmptyStrings = false)]
        public string DisplayName { get; set; } = null!;
        
        public string? Description { get; set; }
        
        public List<string> AllowedClaims { get; set; } = new();
        
        [IgnorePropertyComparison]
        public List<CreateSecretDto> ResourceSecrets { get; set; } = new();
    }
}
