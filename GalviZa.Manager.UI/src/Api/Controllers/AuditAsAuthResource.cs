/*
 * Wraps an identifier as an IAuthorizationResource whose ResourceType is always the constant
 * "audit"; the identifier stays settable after construction.
 */
using GalviZa.Manager.BusinessLogic.Interfaces;

namespace GalviZa.Manager.Api.Controllers
{
    public class AuditAsAuthResource : IAuthorizationResource
    {
        public AuditAsAuthResource(string identifier)
        {
            ResourceIdentifier = identifier;
        }

        public string ResourceType
        {
            get
            {
                return "audit";
            }
        }

        public string ResourceIdentifier { get; set; }
    }
}
