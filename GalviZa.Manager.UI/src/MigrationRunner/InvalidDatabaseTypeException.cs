namespace GalviZa.Manager.MigrationRunner
{
    /// <summary>
    /// Thrown for database types the runner does not handle.
    /// </summary>
    public class InvalidDatabaseTypeException : Exception
    {
        /// <summary>
        /// Creates a new instance of <see cref="InvalidDatabaseTypeException"/> Class.
        /// </summary>
        public InvalidDatabaseTypeException()
        {
        }

        /// <summary>
        /// Creates a new instance of <see cref="InvalidDatabaseTypeException"/> Class.
        /// </summary>
        /// <param name="message">The message.</param>
        public InvalidDatabaseTypeException(string message) : base(message)
        {
        }

        /// <summary>
        /// Creates a new instance of <see cref="InvalidDatabaseTypeException"/> Class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="innerException">The inner exception.</param>
        public InvalidDatabaseTypeException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
