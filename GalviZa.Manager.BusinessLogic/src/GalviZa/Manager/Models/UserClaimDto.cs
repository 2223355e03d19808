/*
 * Pairs a subject identifier with the list of claims held for it.
 */
using System.Collections.Generic;
using GalviZa.Manager.BusinessLogic.Entities.Services;

namespace GalviZa.Manager.Models
{
    public class UserClaimDto
    {
        public string Subject { get; set; }

        public List<ClaimDto> Claims { get; set; }
    }
}
