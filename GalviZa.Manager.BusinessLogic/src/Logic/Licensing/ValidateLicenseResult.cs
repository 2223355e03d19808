namespace GalviZa.Manager.BusinessLogic.Logic.Licensing
{
    /// <summary>
    /// Whether the configured licence key is valid, and why not.
    /// </summary>
    public class ValidateLicenseResult
    {
        public bool IsValid { get; set; }
        public string Message { get; set; }
    }
}
