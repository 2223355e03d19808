/*
 * Holds the claims of one user, exposed as a "userClaim" authorization resource identified by
 * Subject.
 */
using System.Collections.Generic;
using GalviZa.Manager.BusinessLogic.Interfaces;

namespace GalviZa.Manager.BusinessLogic.Entities.Services
{
    public class UserClaim : IAuthorizationResource
    {
        public string Subject { get; set; }
        public List<ClaimDto> Claims { get; set; }

        public string ResourceType => "userClaim";
        public string ResourceIdentifier => Subject;
    }
}
