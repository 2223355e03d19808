namespace GalviZa.Manager.Authorization
{
    /// <summary>
    /// The kind of access a permission check is for; the starter mode handlers apply their limits
    /// by it.
    /// </summary>
    public enum AccessType
    {
        Create,
        View,
        Update,
        Delete,
        ApplyClaim
    }
}
