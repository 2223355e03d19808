namespace Cydetra.CustomIdentity.Interfaces;

/// <summary>
/// How the values of a claim type are checked. The lower-case names are the same values under the
/// names that the mappers use.
/// </summary>
public enum SSOClaimValueType
{
    String,
    Integer,
    DateTime,
    Bool,
    Enum,
    JsonObject,
    Dictionary = Enum,
    string_type = String,
    numeric_type = Integer,
    boolean_type = Bool,
    enum_type = Enum,
    json_object_type = JsonObject
}
