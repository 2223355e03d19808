/*
 * Contract to read the valid consent (or null), create or delete it, and report read-only status.
 */
namespace GalviZa.Manager.BusinessLogic.Features.StarterMode;

public interface IStarterModeConsentStore
{
    bool IsReadOnly { get; }
    Task<StarterModeConsentModel?> GetValidConsent();
    Task CreateConsent();
    Task DeleteConsent();
}
