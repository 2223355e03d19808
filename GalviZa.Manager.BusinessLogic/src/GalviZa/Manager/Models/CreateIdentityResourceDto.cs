using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace GalviZa.Manager.Models
{
    /// <summary>
    /// What the console sends to create an identity resource.
    /// </summary>
    public class CreateIdentityResourceDto
    {
        [Required(AllowEmptyStrings = false)]
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public List<string> AllowedClaims { get; set; }
    }
}
