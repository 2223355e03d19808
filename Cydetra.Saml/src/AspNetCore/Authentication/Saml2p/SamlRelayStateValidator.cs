namespace Cydetra.AspNetCore.Authentication.Saml2p;

/// <summary>
/// Accepts a relay state that is one of the allowed values, ignoring case. An allowed value may
/// hold one '*' wildcard for a host part, such as https://*.mydomain.com; the relay state then
/// matches when it starts and ends like the value. A relay state with a path below an allowed
/// address, such as https://portal.mydomain.com/home, matches too.
/// </summary>
public class SamlRelayStateValidator : ISamlRelayStateValidator
{
    public Task<bool> Validate(string relayState, ICollection<string> allowedRelayStates)
    {
        if (string.IsNullOrWhiteSpace(relayState) || allowedRelayStates == null)
        {
            return Task.FromResult(false);
        }

        var address = Uri.TryCreate(relayState, UriKind.Absolute, out var uri) ? uri.GetLeftPart(UriPartial.Authority) : relayState;
        return Task.FromResult(allowedRelayStates.Any(allowed => Matches(relayState, allowed) || Matches(address, allowed)));
    }

    private static bool Matches(string value, string allowed)
    {
        if (string.IsNullOrWhiteSpace(allowed))
        {
            return false;
        }

        var wildcard = allowed.IndexOf('*');
        if (wildcard < 0)
        {
            return string.Equals(value, allowed, StringComparison.OrdinalIgnoreCase);
        }

        var prefix = allowed[..wildcard];
        var suffix = allowed[(wildcard + 1)..];
        return value.Length >= prefix.Length + suffix.Length
               && value.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)
               && value.EndsWith(suffix, StringComparison.OrdinalIgnoreCase)
               && !value[prefix.Length..^suffix.Length].Contains('/');
    }
}
