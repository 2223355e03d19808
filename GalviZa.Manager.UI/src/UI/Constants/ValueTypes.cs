using GalviZa.Identity;

namespace GalviZa.Manager.UI.Constants;

/// <summary>
/// The claim value type names that the MCP claim type tools accept: those of GalviZaClaimValueType,
/// which the claim type service parses.
/// </summary>
public static class ValueTypes
{
    public const string String = nameof(GalviZaClaimValueType.String);
    public const string Int = nameof(GalviZaClaimValueType.Int);
    public const string Boolean = nameof(GalviZaClaimValueType.Boolean);
    public const string DateTime = nameof(GalviZaClaimValueType.DateTime);
    public const string Enum = nameof(GalviZaClaimValueType.Enum);
}
