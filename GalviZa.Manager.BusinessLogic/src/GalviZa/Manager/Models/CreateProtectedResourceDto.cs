/*
 * Input for creating a protected resource; Name and DisplayName must be present and non-empty
 * under data-annotation validation, while the other members are optional.
 */
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Logic.Services;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace GalviZa.Manager.Models
{
    public class CreateProtectedResourceDto
    {
        [Required(AllowEmptyStrings = false)]
        public string Name { get; set; }

        [Required(AllowEmptyStrings = false)]
        public string DisplayName { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// Both lists start empty, so a caller that sets neither gets empty collections rather than
        /// null.
        /// </summary>
        public List<string> AllowedClaims { get; set; } = new List<string>();

        [IgnorePropertyComparison]
        public List<CreateSecretDto> ResourceSecrets { get; set; } = new List<CreateSecretDto>();
    }
}
