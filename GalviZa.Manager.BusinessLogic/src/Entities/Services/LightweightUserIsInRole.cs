using GalviZa.Manager.BusinessLogic.Constants;
using GalviZa.Manager.BusinessLogic.Interfaces;

namespace GalviZa.Manager.BusinessLogic.Entities.Services
{
    /// <summary>
    /// A user row of a role's member search, flagged with whether the user holds the role. Its
    /// rights are those of a user.
    /// </summary>
    public class LightweightUserIsInRole : IAuthorizationResource
    {
        public string Id { get; set; }
        public string Email { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string UserName { get; set; }
        public bool IsInRole { get; set; }

        public string ResourceType => AuthorizationResourceTypes.User;
        public string ResourceIdentifier => Id;
    }
}
