namespace Cydetra.Saml.Services;

public interface ISamlTimeComparer
{
    /// <summary>
    /// Tolerance absorbs clock skew between the parties; it defaults to 10.
    /// </summary>
    bool IsPast(DateTime value, int tolerance = 10);

    bool IsFuture(DateTime value, int tolerance = 10);
}
