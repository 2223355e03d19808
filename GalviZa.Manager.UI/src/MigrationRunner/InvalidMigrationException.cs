namespace GalviZa.Manager.MigrationRunner
{
    /// <summary>
    /// Thrown when a migration is found to be invalid for the runner.
    /// </summary>
    public class InvalidMigrationException : Exception
    {
        /// <summary>
        /// Creates a new instance of <see cref="InvalidMigrationException"/> Class.
        /// </summary>
        public InvalidMigrationException()
        {
        }

        /// <summary>
        /// Creates a new instance of <see cref="InvalidMigrationException"/> Class.
        /// </summary>
        /// <param name="message">The message.</param>
        public InvalidMigrationException(string message) : base(message)
        {
        }

        /// <summary>
        /// Creates a new instance of <see cref="InvalidMigrationException"/> Class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="innerException">The inner exception.</param>
        public InvalidMigrationException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
