/*
 * Pairs a user with an add-or-remove choice and exposes it as a "user" authorization resource
 * identified by Subject.
 */
using GalviZa.Manager.BusinessLogic.Interfaces;

namespace GalviZa.Manager.BusinessLogic.Entities.Services
{
    public class AddOrRemoveUser:IAuthorizationResource
    {
        public string Subject { get; set; }
        public string Username { get; set; }
        public RemoveOrAddFromRole AddOrRemove { get; set; }
        public string ResourceType => "user";
        public string ResourceIdentifier => Subject;
    }
}
