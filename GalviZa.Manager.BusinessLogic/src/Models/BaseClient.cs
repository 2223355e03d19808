/*
 * Presents a client as an authorization resource whose type is always "client" and whose
 * identifier is the Id field.
 */
using GalviZa.Manager.BusinessLogic.Interfaces;

namespace GalviZa.Manager.BusinessLogic.Models
{
    public class BaseClient : IAuthorizationResource
    {
        protected string Id;
        public string ResourceType { get => "client"; }
        public string ResourceIdentifier { get => Id; }
    }
}
