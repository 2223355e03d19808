namespace Cydetra.IdentityModel.Metadata;

/// <summary>
/// An indexed metadata entry that may be marked as the default one.
/// </summary>
public interface IIndexedEntryWithDefault
{
    bool? IsDefault { get; set; }
}
