/*
 * Client kinds with display names. Unknown is listed first, so it takes value 0, which is the
 * default of an uninitialised field of this type.
 */
using System.ComponentModel.DataAnnotations;

namespace GalviZa.Manager.BusinessLogic.Entities.Services
{
    /// <summary>
    /// The enum of possible clients
    /// </summary>
    public enum GenericClientType
    {
        [Display(Name = "Unknown Client")]
        Unknown,

        [Display(Name = "Server Side Client")]
        ServerSide,

        [Display(Name = "Machine")]
        Machine,

        [Display(Name = "Native")]
        Native,

        [Display(Name = "Device")]
        Device,

        [Display(Name = "SAML")]
        Saml,
        
        [Display(Name = "WS-Fed")]
        WsFed,

        [Display(Name = "Browser-Based Client")]
        BrowserBased,

        /// <summary>
        /// Values are implicit, so inserting a member anywhere but the end shifts every later
        /// number, and any stored numbers would then map to different kinds.
        /// </summary>
        [Display(Name = "Legacy Client Side Client")]
        LegacyClientSide,

        [Display(Name = "Server Side PKCE Client")]
        ServerSidePKCE,

        [Display(Name = "CIBA Machine Client")]
        CIBAMachine,

        [Display(Name = "Native PKCE")]
        NativePKCE
    }
}
