using System.Globalization;

namespace CYDETRA.Audit;

/// <summary>
/// An audit description kept as a format and its arguments until it is written. The format is
/// either the key of a text in the caller's resources (e.g. "SuccessGetAuditEvents") or the text
/// itself (e.g. "Successfully imported {0} from CSV").
/// </summary>
public class FormattedString
{
    public FormattedString(string format, params object[] arguments)
    {
        Format = format ?? string.Empty;
        Arguments = arguments ?? [];
    }

    public string Format { get; }

    public object[] Arguments { get; }

    /// <summary>
    /// A plain text, such as an already built description of changes, with no arguments.
    /// </summary>
    public static explicit operator FormattedString(string text) => new(text);

    /// <summary>
    /// Looks the format up by key and fills in the arguments. A key that <paramref name="findText"/>
    /// doesn't know is used as the format itself; one with no place for its arguments (a bare key,
    /// e.g. "SuccessCreateUser") is written with its arguments after it, each after " | ".
    /// </summary>
    public string ToString(Func<string, string> findText, IFormatProvider culture)
    {
        var format = findText?.Invoke(Format);
        if (format is null && !Format.Contains('{') && Arguments.Length > 0)
        {
            return string.Join(" | ", Arguments.Select(argument => Convert.ToString(argument, culture)).Prepend(Format));
        }

        format ??= Format;
        return Arguments.Length == 0 ? format : string.Format(culture, format, Arguments);
    }

    public override string ToString() => ToString(null, CultureInfo.InvariantCulture);
}
