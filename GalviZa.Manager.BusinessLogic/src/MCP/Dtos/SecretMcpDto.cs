/*
 * Describes a client secret whose Type decides how Value is read. Type and Value are required
 * members, so every object initializer must set them.
 */
using System;
using System.ComponentModel;

namespace GalviZa.Manager.BusinessLogic.MCP.Dtos;


[Description("Represents a client secret")]
public class SecretMcpDto
{
    /// <summary>
    /// Nullable and not required, unlike Type and Value.
    /// </summary>
    public string? Id { get; set; }
    [Description("Options are: SharedSecret, X509Thumbprint, X509CertificateBase64 or X509Name")]
    public required string Type { get; set; }
    [Description("The Value depends on the Type")]
    public required string Value { get; set; }
    [Description("Description of the secret (optional)")]
    public string? Description { get; set; }
    /// <summary>
    /// Both dates are nullable, so either can be left unset.
    /// </summary>
    [Description("Expiration date of the secret in UTC format (optional)")]
    public DateTime? Expiration { get; set; }
    [Description("Creation date of the secret in UTC format (optional)")]
    public DateTime? Created { get; set; }
}
