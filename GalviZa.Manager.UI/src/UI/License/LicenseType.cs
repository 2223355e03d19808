/*
 * Kinds of license; None, the first member, is the default value.
 */
#nullable disable

namespace GalviZa.Manager.UI.License
{
    public enum LicenseType
    {
        None,
        Production,
        NonProduction,
        Demo
    }
}
