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
        /// Only Web, MobileApplication and M2M clients are allowed in starter mode. Every other
        /// type, including any enum member added later, falls through and is denied.
        /// </summary>
        public override bool CanCreateClientInStarterMode(DuendeClient client)
        {
            switch(client.ClientType)
            {
                case GenericClientType.Web:
                case GenericClientType.MobileApplication:
                case GenericClientType.M2M:
                    return true;
            }

            return false;
        }
    }
}
