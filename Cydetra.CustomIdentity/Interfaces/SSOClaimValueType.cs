namespace Cydetra.CustomIdentity.Interfaces;

/// <summary>
/// How the values of a claim type are checked. The first names are the ones the console's callers
/// send and read back (GalviZaClaimValueType's: String, Int, DateTime, Boolean, Enum); Integer and
/// Bool, and the lower-case names, are the same values under the names that the services and the
/// mappers use.
/// </summary>
public enum SSOClaimValueType
{
    String,
    Int,
    DateTime,
    Boolean,
    Enum,
    JsonObject,
    Integer = Int,
    Bool = Boolean,
    Dictionary = Enum,
    string_type = String,
    numeric_type = Integer,
    boolean_type = Bool,
    enum_type = Enum,
    json_object_type = JsonObject
}
