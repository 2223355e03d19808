/*
 * Kinds of license; legacy licenses are read as Production.
 */
using Newtonsoft.Json;

namespace cydetra.tools.licensevalidator.License
{
    public enum LicenseType
    {
        None          = 0,
        Production    = 1,
        NonProduction = 2,
        Demo          = 3
    }
}
