namespace MigrationRunner
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Thrown when the migration process was unsuccessful.
    /// </summary>
    public class MigrationFailedException : Exception
    {
        /// <summary>
        /// Instantiates an instance of <see cref="MigrationFailedException" />
        /// </summary>
        public MigrationFailedException()
        {
        }

        /// <summary>
        /// Instantiates an instance of <see cref="MigrationFailedException" />
        /// /// </summary>
        /// <param name="message">Error message</param>
        public MigrationFailedException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Instantiates an instance of <see cref="MigrationFailedException" />
        /// /// </summary>
        /// <param name="message">Error message</param>
        /// <param name="innerException">Inner exception.</param>
        public MigrationFailedException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Instantiates an instance of <see cref="MigrationFailedException" /> from serialized data
        /// </summary>
        /// <param name="info">Serialization info</param>
        /// <param name="context">Streaming context</param>
        protected MigrationFailedException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
