/*
 * License kinds; None is the zero value and so the default.
 */
namespace GalviZa.Manager.UI.Duende.License;

public enum LicenseType
{
    None,
    Production,
    NonProduction,
    Demo
}
