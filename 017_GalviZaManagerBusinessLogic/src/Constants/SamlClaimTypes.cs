using System.Reflection;
using System.Security.Claims;

namespace GalviZa.Manager.BusinessLogic.Constants;

/// <summary>
/// The attribute names a claim may be mapped to for SAML and WS-Federation: the standard claim type
/// URIs (System.Security.Claims.ClaimTypes).
/// </summary>
public static class SamlClaimTypes
{
    private static readonly IReadOnlyList<string> All = typeof(ClaimTypes)
        .GetFields(BindingFlags.Public | BindingFlags.Static)
        .Where(field => field.IsLiteral && field.FieldType == typeof(string))
        .Select(field => (string)field.GetRawConstantValue())
        .ToList();

    public static IReadOnlyList<string> GetAll() => All;
}
