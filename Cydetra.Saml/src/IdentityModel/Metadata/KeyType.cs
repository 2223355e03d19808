namespace Cydetra.IdentityModel.Metadata;

/// <summary>
/// The use of a metadata KeyDescriptor; Unspecified means the key serves both uses.
/// </summary>
public enum KeyType
{
    Unspecified,
    Signing,
    Encryption
}
