namespace MigrationRunner
{
    using System.Diagnostics;
    using System.Threading.Tasks;

    /// <summary>
    /// <see cref="IProcessRunner"/>
    /// </summary>
    public class ProcessRunner : IProcessRunner
    {
        /// <summary>
        /// <see cref="IProcessRunner.Run"/>
        /// </summary>
        public async Task<string> Run(string[] args, string directory)
        {
            // The arguments are joined into one command line, so any quoting has to be done by the
            // caller before it gets here.
            var proc = new Process {
                StartInfo = new ProcessStartInfo {
                    FileName = "dotnet",
                    Arguments = string.Join(" ", args),
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    CreateNoWindow = true,
                    WorkingDirectory = directory
                }
            };
            proc.Start();
            //both streams are read at once, otherwise a full pipe blocks the process
            //read here: https://msdn.microsoft.com/en-us/library/system.diagnostics.process.standarderror%28v=vs.110%29.aspx
            var outputTask = proc.StandardOutput.ReadToEndAsync();
            // Standard output is already being read in the background while this read runs, so
            // neither pipe can fill up and stall the process.
            var error = await proc.StandardError.ReadToEndAsync();
            // Any output on standard error counts as failure, even if the process exits with code
            // zero. The exit code itself is never checked.
            if (!string.IsNullOrEmpty(error)) throw new MigrationFailedException(error);
            //but we need the output so...
            return await outputTask;
        }
    }
}
