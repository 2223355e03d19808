/*
 * Holds a SAML status code, which must be non-blank, with an optional message and detail, and
 * formats them for display.
 */
using System;
using System.Text;

namespace Cydetra.Saml.Models;

public class SamlResponseStatus
{
    public SamlResponseStatus(string code)
    {
        if (string.IsNullOrWhiteSpace(code))
        {
            throw new ArgumentNullException(nameof(code));
        }

        Code = code;
    }

    /// <summary>
    /// Blank parts are skipped: code X with message m and no detail gives Code: 'X', Message: 'm'.
    /// </summary>
    public override string ToString()
    {
        bool hasMessage = !string.IsNullOrWhiteSpace(this.Message);
        bool hasDetail  = !string.IsNullOrWhiteSpace(this.Detail);

        var str = new StringBuilder();
        str.Append($"Code: '{this.Code}'");

        if (hasMessage)
        {
            str.Append($", Message: '{this.Message}'");
        }

        if (hasDetail)
        {
            str.Append($", Detail: '{this.Detail}'");
        }

        return str.ToString();
    }

    public string Code { get; }

    public string Message { get; set; }

    public string Detail { get; set; }
}
