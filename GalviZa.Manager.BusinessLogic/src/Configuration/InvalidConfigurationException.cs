namespace GalviZa.Manager.BusinessLogic.Configuration;

/// <summary>
/// A configuration setting is missing or has a value the console cannot use.
/// </summary>
public class InvalidConfigurationException : Exception
{
    public InvalidConfigurationException(string message) : base(message)
    {
    }
}
