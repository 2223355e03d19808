/*
 * Completes a SAML single logout by handing its outcome to Duende IdentityServer's own end-session
 * result.
 */
using Duende.IdentityServer.Endpoints.Results;
using Duende.IdentityServer.Validation;
using Microsoft.AspNetCore.Http;
using Cydetra.Saml.Endpoints;

namespace Cydetra.Saml.DuendeIdentityServer.Endpoints.Results;

internal class IdentityServerEndSessionResult : ISamlEndpointResult
{
    private bool _isError;
    private string? _error;
    private string? _errorDescription;

    public IdentityServerEndSessionResult(bool isError, string? error, string? errorDescription)
    {
        _isError = isError;
        _error = error;
        _errorDescription = errorDescription;
    }

    public async Task Execute(HttpContext context)
    {
        // The stored error flag, code and description are packed into an
        // EndSessionValidationResult, the form that EndSessionResult takes, and EndSessionResult
        // then writes the response to the context.
        var langResult = new EndSessionValidationResult()
        {
            IsError = _isError,
            Error = _error,
            ErrorDescription = _errorDescription
        };
        
        await new EndSessionResult(langResult).ExecuteAsync(context);    
    }
}
