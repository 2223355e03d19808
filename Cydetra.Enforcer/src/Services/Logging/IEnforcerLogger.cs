namespace Cydetra.Enforcer.Services.Logging
{
    /// <summary>
    /// Writes the Enforcer's log messages
    /// </summary>
    public interface IEnforcerLogger
    {
        void LogInformation(string message);
        void LogWarning(string message);
    }

    /// <summary>
    /// Creates a logger for one source (a part of the Enforcer)
    /// </summary>
    public interface IEnforcerLoggerFactory
    {
        IEnforcerLogger Create(string source);
    }
}
