namespace MigrationRunner
{
    /// <summary>
    /// The result of a migration
    /// </summary>
    public class MigrationResult
    {
        /// <summary>
        /// Whether the migration was successful.
        /// </summary>
        public bool Successful { get; set; }
        
        /// <summary>
        /// A description of the error that occured, if any.
        /// </summary>
        public string ErrorMessage { get; set; }
        
        /// <summary>
        /// Instantiates an instance of <see cref="MigrationResult"/> with Success
        /// </summary>
        /// <returns></returns>
        public static MigrationResult Success()
        {
            // ErrorMessage stays null on success, so callers should check Successful rather than
            // test the message.
            return new MigrationResult {Successful = true};
        }
        
        /// <summary>
        /// Instantiates an instance of <see cref="MigrationResult" /> with Failure 
        /// </summary>
        /// <param name="error">Error message</param>
        /// <returns></returns>
        public static MigrationResult Failure(string error)
        {
            // Failure is decided by what the process wrote to standard error, so the message may
            // be any text the tool printed and need not be a structured error.
            return new MigrationResult {Successful = false, ErrorMessage = error};
        }
    }
}
