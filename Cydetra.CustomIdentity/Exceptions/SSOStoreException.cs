namespace Cydetra.CustomIdentity.Exceptions;

/// <summary>
/// A store operation failed; the message says why. Every store exception derives from it.
/// </summary>
public class SSOStoreException : Exception
{
    public SSOStoreException(string message = null) : base(message)
    {
    }
}

/// <summary>
/// The user, role or claim type that an operation names does not exist.
/// </summary>
public class SSOStoreResourceNotFoundException : SSOStoreException
{
    public SSOStoreResourceNotFoundException(string message = null) : base(message)
    {
    }
}
