using GalviZa.Manager.Authorization;
using GalviZa.Manager.BusinessLogic.Entities;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Logic.Licensing;

namespace GalviZa.Manager.UI.Duende.Authorization;

public class DuendeStarterModeAuthorizationHandler : StarterModeAuthorizationHandler<DuendeClient>
{
    public DuendeStarterModeAuthorizationHandler(IAuthorizationHandler component, ILicenseValidationService licenseValidationService) : base(component, licenseValidationService)
    {
    }

    /// <summary>
    /// Only browser-based, native (PKCE) and device application types may be created in starter mode; every other
    /// type, including any added to GenericClientType later, falls to the default arm and is
    /// refused.
    /// </summary>
    public override bool CanCreateClientInStarterMode(DuendeClient client) => client.ClientType switch
    {
        GenericClientType.BrowserBased => true,
        GenericClientType.NativePKCE => true,
        GenericClientType.Device => true,
        _ => false,
    };
}
