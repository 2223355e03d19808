using System.Linq;
using System.Reflection;
using System.Security.Claims;

namespace GalviZa.Manager.BusinessLogic.Constants;

/// <summary>
/// The SAML attribute names (the claim type URIs of System.Security.Claims.ClaimTypes) that SAML and
/// WS-Federation claim mappings may name.
/// </summary>
public static class SamlClaimTypes
{
    private static readonly string[] All = typeof(ClaimTypes)
        .GetFields(BindingFlags.Public | BindingFlags.Static)
        .Where(field => field.IsLiteral && field.FieldType == typeof(string))
        .Select(field => (string)field.GetRawConstantValue())
        .ToArray();

    /// <summary>
    /// Returns a new list on every call, so callers may change it freely.
    /// </summary>
    public static List<string> GetAll() => All.ToList();
}
