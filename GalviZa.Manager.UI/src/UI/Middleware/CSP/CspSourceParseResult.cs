/*
 * Holds a source split into scheme, host, port and path-with-query strings.
 */
namespace GalviZa.Manager.UI.Middleware.CSP;

internal class CspSourceParseResult
{
    public string Scheme { get; set; }
    public string Host { get; set; }
    public string Port { get; set; }
    public string PathAndQuery { get; set; }
}
