using System.Security.Cryptography.X509Certificates;
using Microsoft.IdentityModel.Tokens;

namespace Cydetra.IdentityModel.Tokens;

/// <summary>
/// Signing Credentials that are based on X509 based security key.
/// </summary>
public class X509SigningCredentials : SigningCredentials
{
	/// <summary>
	/// Initializes an instance of <see cref="X509SigningCredentials"/> class using RSA-SHA256 signing and SHA-256 digest.
	/// </summary>
	public X509SigningCredentials(X509Certificate2 certificate)
		: base(
			new X509SecurityKey(certificate),
			SecurityAlgorithms.RsaSha256Signature,
			SecurityAlgorithms.Sha256Digest)
	{
		// The certificate is kept so callers can reach it directly; the key wraps the same
		// instance.
		Certificate = certificate;
	}

	/// <summary>
	/// Initialize an instance of <see cref="X509SigningCredentials"/> class with the given algorithms.
	/// </summary>
	/// <param name="certificate">cert with the private portion of Rsa.</param>
	/// <param name="algorithm">the signing algorithm associated with the <see cref="X509SigningCredentials" />.</param>
	/// <param name="digest">the digest algorithm associated with the <see cref="X509SigningCredentials" />.</param>
	public X509SigningCredentials(X509Certificate2 certificate, string algorithm, string digest)
		: base(new X509SecurityKey(certificate), algorithm, digest)
	{
		// The algorithm and digest are passed on as given and are not checked against the key type
		// here.
		Certificate = certificate;
	}

	/// <summary>
	/// Gets the <see cref="X509Certificate2"/> used when creating the <see cref="X509SigningCredentials"/>.
	/// </summary>
	public X509Certificate2 Certificate { get; }
}
