namespace GalviZa.Identity;

/// <summary>
/// Stored per claim type and decides how a claim value is checked; only String leaves validation
/// entirely to the end system.
/// </summary>
public enum GalviZaClaimValueType
{
    /// <summary>
    /// Validation is within the end system only. So string value can practically be anything
    /// </summary>
    String,

    /// <summary>
    /// Can be constrained by min and max properties
    /// </summary>
    Int,

    /// <summary>
    /// Can be constrained by min and max properties
    /// </summary>
    DateTime,

    /// <summary>
    /// true or false
    /// </summary>
    Boolean,

    /// <summary>
    /// string value must be one of the allowed values defined in GalviZaEnumClaimTypeValue domain 
    /// </summary>
    Enum,

    /// <summary>
    /// A JSON object
    /// </summary>
    JsonObject,

    // The same values under the names that the bootstrap and the mappers use.
    Date = DateTime,
    Dictionary = Enum,
    string_type = String,
    numeric_type = Int,
    boolean_type = Boolean,
    enum_type = Enum,
    json_object_type = JsonObject
}
