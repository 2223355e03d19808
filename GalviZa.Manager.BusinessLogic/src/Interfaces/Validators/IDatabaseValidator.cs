/*
 * Reports whether the database supports the SAML and configuration features.
 */
namespace GalviZa.Manager.BusinessLogic.Interfaces.Validators;

public interface IDatabaseValidator
{
    bool IsSamlCapable();
    bool IsConfigurationCapable();
}
