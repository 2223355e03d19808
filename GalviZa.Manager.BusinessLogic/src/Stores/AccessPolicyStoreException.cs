namespace GalviZa.Manager.BusinessLogic.Stores;

/// <summary>
/// The access policy could not be read or stored.
/// </summary>
public class AccessPolicyStoreException : Exception
{
    public AccessPolicyStoreException(string message) : base(message)
    {
    }
}
