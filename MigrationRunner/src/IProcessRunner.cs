namespace MigrationRunner
{
    using System.Threading.Tasks;

    /// <summary>
    /// Handles running of a process from the '.dll'
    /// </summary>
    public interface IProcessRunner
    {
        /// <summary>
        /// Runs a process from the '.dll'.
        /// This is not intended to be used by the consumer of the package.
        /// </summary>
        /// <param name="args">Arguments to pass to the '.dll'</param>
        /// <param name="directory">The directory to run the process</param>
        Task<string> Run(string[] args, string directory);
    }
}
