namespace GalviZa.Manager.BusinessLogic.Constants;

/// <summary>
/// The signature and digest algorithms a WS-Federation relying party may be given.
/// </summary>
public static class RelyingPartyAlgorithms
{
    public const string RsaSha256 = "http://www.w3.org/2001/04/xmldsig-more#rsa-sha256";
    public const string RsaSha384 = "http://www.w3.org/2001/04/xmldsig-more#rsa-sha384";
    public const string RsaSha512 = "http://www.w3.org/2001/04/xmldsig-more#rsa-sha512";
    public const string Sha256 = "http://www.w3.org/2001/04/xmlenc#sha256";
    public const string Sha384 = "http://www.w3.org/2001/04/xmldsig-more#sha384";
    public const string Sha512 = "http://www.w3.org/2001/04/xmlenc#sha512";

    /// <summary>
    /// Signature algorithms come first, then digests. Each URI is a published XML Signature or
    /// Encryption identifier and is matched as an exact string.
    /// </summary>
    public static IReadOnlyList<string> GetAll() => [RsaSha256, RsaSha384, RsaSha512, Sha256, Sha384, Sha512];
}
