/*
 * Keeps a SAML request's correlation data in a browser cookie between sending a request to an
 * identity provider and receiving its reply. Add serializes the message, protects it with a data
 * protector bound to a fixed purpose, base64url-encodes it and writes a cookie named from the
 * builder's base name plus hashes of the IdP entity id and the request id. Get rebuilds that name
 * from InResponseTo, so a reply only finds the cookie written for its own request and IdP; it
 * reverses the encoding, then deletes the cookie so it is used once. A decode or unprotect failure
 * also deletes the cookie and yields null. Add and Remove need a current HttpContext to build
 * cookie options.
 */
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Cydetra.IdentityModel.Metadata;
using System.Security.Cryptography;
using System.Text;

namespace Cydetra.AspNetCore.Authentication.Saml2p.Cookies;

public class CookieCorrelationStore : ISamlCorrelationStore
{
	/// <summary>
	/// The purpose isolates this protector: data protected under another purpose fails to unprotect
	/// here, and changing the string makes cookies already issued unreadable.
	/// </summary>
	private const string ProtectorPurpose = "saml2p.correlation";
	private readonly IHttpContextAccessor contextAccessor;
	private readonly IDataProtector protector;
	private readonly ILogger<CookieCorrelationStore> logger;

	public CookieCorrelationStore(
		IHttpContextAccessor contextAccessor,
		IDataProtectionProvider dataProtectionProvider,
		ILogger<CookieCorrelationStore> logger)
	{
		this.contextAccessor = contextAccessor ?? throw new ArgumentNullException(nameof(contextAccessor));
		this.protector = (dataProtectionProvider ?? throw new ArgumentNullException(nameof(dataProtectionProvider))).CreateProtector(ProtectorPurpose);
		this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
	}

	/// <summary>
	/// Throws when no request is in progress, because Add and Remove need the context to build
	/// cookie options.
	/// </summary>
	private HttpContext CurrentContext => this.contextAccessor.HttpContext ?? throw new InvalidOperationException("HttpContext unavailable.");

	public Task Add(HttpResponse response, SamlRequestCorrelationMessage requestCorrelationMessage, CookieBuilder cookieBuilder, EntityId idpEntityId)
	{
		ArgumentNullException.ThrowIfNull(response);
		ArgumentNullException.ThrowIfNull(requestCorrelationMessage);
		ArgumentNullException.ThrowIfNull(cookieBuilder);
		ArgumentNullException.ThrowIfNull(idpEntityId);

		var idFromRequest = requestCorrelationMessage.MessageId;
		// Serialize, then Protect, then base64url so the value is cookie-safe text; Get undoes
		// these steps in reverse order.
		var protectedCorrelationMessage = Base64UrlTextEncoder.Encode(this.protector.Protect(requestCorrelationMessage.Serialize()));
		var cookieOptions = cookieBuilder.Build(this.CurrentContext);
		// The name includes the request id, so several outstanding requests to the same IdP each
		// get their own cookie.
		var name = GenerateUniqueCookieName(cookieBuilder.Name, idpEntityId.Id, idFromRequest);

		response.Cookies.Append(name, protectedCorrelationMessage, cookieOptions);
		this.logger.LogDebug("Added SAML correlation cookie {CookieName} for IdP {EntityId} request {RequestId}.", name, idpEntityId, idFromRequest);

		return Task.CompletedTask;
	}

	public Task<SamlRequestCorrelationMessage?> Get(string inResponseTo, HttpRequest request, CookieBuilder cookieBuilder, EntityId idpEntityId)
	{
		ArgumentNullException.ThrowIfNull(inResponseTo);
		ArgumentNullException.ThrowIfNull(request);
		ArgumentNullException.ThrowIfNull(cookieBuilder);
		ArgumentNullException.ThrowIfNull(idpEntityId);

		SamlRequestCorrelationMessage? samlCorrelationMessage = null;

		// inResponseTo must equal the MessageId given to Add, and idpEntityId.Id the same entity
		// id, or the hashed name differs and the lookup misses.
		var name = GenerateUniqueCookieName(cookieBuilder.Name, idpEntityId.Id, inResponseTo!);

		// An empty value counts as missing: null is returned and nothing is deleted.
		if (!request.Cookies.TryGetValue(name, out var cookieValue) || string.IsNullOrEmpty(cookieValue))
		{
			this.logger.LogDebug("Correlation cookie {CookieName} not found for IdP {EntityId} responseTo {InResponseTo}.", name, idpEntityId, inResponseTo);
			return Task.FromResult(samlCorrelationMessage);
		}

		try
		{
			// Decode throws FormatException on malformed base64url; Unprotect throws
			// CryptographicException if the payload was altered, protected with another key, or
			// protected under another purpose.
			var bytes = Base64UrlTextEncoder.Decode(cookieValue);
			samlCorrelationMessage = new SamlRequestCorrelationMessage(this.protector.Unprotect(bytes));
            this.logger.LogDebug("Validated SAML correlation cookie {CookieName} for IdP {EntityId} responseTo {InResponseTo}.", name, idpEntityId, inResponseTo);

            // Remove completes synchronously, so its task is not awaited; once the browser applies
            // the deletion, a second reply for the same request finds no cookie.
            Remove(inResponseTo, request.HttpContext.Response, cookieBuilder, idpEntityId);
            this.logger.LogDebug("Removed (one-time use) correlation cookie {CookieName} for IdP {EntityId} responseTo {InResponseTo}.", name, idpEntityId, inResponseTo);
        }
		catch (CryptographicException ce)
		{
			this.logger.LogWarning(ce, "Cryptographic failure unprotecting correlation cookie {CookieName} for IdP {EntityId} responseTo {InResponseTo}. Deleting.", name, idpEntityId, inResponseTo);
			Remove(inResponseTo, request.HttpContext.Response, cookieBuilder, idpEntityId);
		}
		catch (FormatException fe)
		{
			this.logger.LogWarning(fe, "Format failure decoding correlation cookie {CookieName} for IdP {EntityId} responseTo {InResponseTo}. Deleting.", name, idpEntityId, inResponseTo);
			Remove(inResponseTo, request.HttpContext.Response, cookieBuilder, idpEntityId);
		}
		catch (ArgumentException ae)
		{
			this.logger.LogWarning(ae, "Argument failure processing correlation cookie {CookieName} for IdP {EntityId} responseTo {InResponseTo}. Deleting.", name, idpEntityId, inResponseTo);
			Remove(inResponseTo, request.HttpContext.Response, cookieBuilder, idpEntityId);
		}

		return Task.FromResult(samlCorrelationMessage);
	}

	/// <summary>
	/// Delete sends an expired cookie; its options come from the same builder as in Add, so path
	/// and domain match and the browser drops the original.
	/// </summary>
	public Task Remove(string inResponseTo, HttpResponse response, CookieBuilder cookieBuilder, EntityId idpEntityId)
	{
		ArgumentNullException.ThrowIfNull(inResponseTo);
		ArgumentNullException.ThrowIfNull(response);
		ArgumentNullException.ThrowIfNull(cookieBuilder);
		ArgumentNullException.ThrowIfNull(idpEntityId);

		var name = GenerateUniqueCookieName(cookieBuilder.Name, idpEntityId.Id, inResponseTo!);
		var cookieOptions = cookieBuilder.Build(this.CurrentContext);
		response.Cookies.Delete(name, cookieOptions);
		this.logger.LogDebug("Removed correlation cookie {CookieName} for IdP {EntityId} responseTo {InResponseTo}.", name, idpEntityId, inResponseTo);

		return Task.CompletedTask;
	}

	/// <summary>
	/// Each input is hashed with SHA-256 and base64url-encoded without padding, so both parts are
	/// 43 characters no matter how long or unusual the entity id or request id is.
	/// </summary>
	private static string GenerateUniqueCookieName(string baseName, string identityProviderEntityId, string id)
	{
		using var sha = SHA256.Create();
		var entityIdHash = sha.ComputeHash(Encoding.UTF8.GetBytes(identityProviderEntityId));
		var idHash = sha.ComputeHash(Encoding.UTF8.GetBytes(id));
		var entityIdHashData = Microsoft.AspNetCore.WebUtilities.WebEncoders.Base64UrlEncode(entityIdHash);
		var idHashData = Microsoft.AspNetCore.WebUtilities.WebEncoders.Base64UrlEncode(idHash);

		// Trim removes leading and trailing dots so separators do not double; a base name ".saml."
		// gives "saml.<43 chars>.<43 chars>".
		return $"{baseName.Trim('.')}.{entityIdHashData}.{idHashData}";
	}
}
