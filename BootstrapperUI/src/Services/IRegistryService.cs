namespace BootstrapperUI.Services
{
    public interface IRegistryService
    {
        /// <summary>
        /// The folder AdminUI is installed in (ProgramPath of HKLM\SOFTWARE\RenviRex\AdminUI).
        /// </summary>
        string GetInstallDirectory();
    }
}
