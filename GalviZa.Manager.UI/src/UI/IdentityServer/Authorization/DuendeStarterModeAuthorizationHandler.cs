using GalviZa.Manager.Authorization;
using GalviZa.Manager.BusinessLogic.Entities;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Logic.Licensing;

namespace GalviZa.Manager.UI.IdentityServer.Authorization
{
    public class DuendeStarterModeAuthorizationHandler : StarterModeAuthorizationHandler<DuendeClient>
    {
        public DuendeStarterModeAuthorizationHandler(IAuthorizationHandler component, ILicenseValidationService licenseValidationService) : base(component, licenseValidationService)
        {
        }

        /// <summary>
        /// Only server-side, native and machine clients are allowed in starter mode. Every other
        /// type, including any enum member added later, falls through and is denied, as is a null
        /// client (a resource that is no DuendeClient, which the base hands on as null).
        /// </summary>
        public override bool CanCreateClientInStarterMode(DuendeClient client)
        {
            switch(client?.ClientType)
            {
                case GenericClientType.ServerSide:
                case GenericClientType.Native:
                case GenericClientType.Machine:
                    return true;
            }

            return false;
        }
    }
}
