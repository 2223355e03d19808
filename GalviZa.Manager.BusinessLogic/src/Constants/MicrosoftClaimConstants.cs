namespace GalviZa.Manager.BusinessLogic.Constants
{
    /// <summary>
    /// Claims that are specified by Microsoft
    /// </summary>
    public static class MicrosoftClaimConstants
    {
        /// <summary>
        /// A claim that describes how an End-User authenticated. 
        /// Microsoft long form: http://schemas.microsoft.com/claims/authnmethodsreferences
        /// </summary>
        public const string AuthenticationMethod = "http://schemas.microsoft.com/claims/authnmethodsreferences";
    }
}
