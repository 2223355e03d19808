using System.Security.Cryptography;

namespace Cydetra.Saml;

/// <summary>
/// Random bytes from the system's cryptographic generator.
/// </summary>
public static class SamlCryptoRandom
{
    public static byte[] CreateRandomBytes(int length) => RandomNumberGenerator.GetBytes(length);
}
