/*
 * Copies the loggable fields of a validated SAML message into a flat object whose ToString yields
 * JSON through LogSerializer.
 */
using System.Security.Claims;
using Cydetra.Saml.Validation;

namespace Cydetra.Saml.Logging;

internal class ValidatedSamlMessageLog
{
    public ValidatedSamlMessageLog(ValidatedSamlMessage request)
    {
        Issuer = request.Message?.Issuer?.Id;

        // Client fields stay null when there is no client, so they are omitted from the JSON
        // output.
        if (request.Client != null)
        {
            ClientId = request.Client.ClientId;
            ClientName = request.Client.ClientName;
        }

        // With no subject, SubjectId stays null and drops out of the JSON; a subject without a sub
        // claim is logged as anonymous.
        if (request.Subject != null)
        {
            Claim subJamClaim = request.Subject.FindFirst("sub");

            SubjectId = subJamClaim != null ? subJamClaim.Value : "anonymous";
        }

        BindingType = request.BindingType;
        RelayState = request.RelayState;
        SignatureAlgorithm = request.SignatureAlgorithm;
    }

    public string Issuer { get; set; }

    public string SubjectId { get; set; }

    public string BindingType { get; set; }

    public string RelayState { get; set; }

    public string SignatureAlgorithm { get; set; }

    public string ClientId { get; set; }

    public string ClientName { get; set; }

    public override string ToString() => LogSerializer.Serialize(this);
}
