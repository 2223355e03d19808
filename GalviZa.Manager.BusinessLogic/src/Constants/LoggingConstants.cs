/*
 * Holds the Serilog output template and level label strings in short and long forms.
 */
namespace GalviZa.Manager.BusinessLogic.Constants;

public class LoggingConstants
{
    #region Serilog

    #region Serilog Info

    /// <summary>
    /// Renders the timestamp to milliseconds, the level and the message, then a newline and any
    /// exception text. Serilog fills each braced property.
    /// </summary>
    public const string OutputTemplate = @"{Timestamp:yyyy-MM-dd HH:mm:ss.fff} [{Level}] Message: {Message}{NewLine}{Exception}";
    public const string DebugShort = "DBG";
    public const string DebugLong = "DEBUG";
    public const string InfoShort = "INFORMATION";
    public const string InfoLong = "INFO";
    public const string WarnShort = "WARN";
    public const string WarnLong = "WARNING";
    public const string ErrorShort = "ERR";
    public const string ErrorLong = "ERROR";
    public const string CriticalLong = "CRITICAL";
    public const string VerboseLong = "VERBOSE";

    #endregion

    #endregion
}
