namespace Cydetra.Saml.Events;

/// <summary>
/// An event of the SAML identity provider; the host's event service passes it on to its own sinks.
/// </summary>
public abstract class SamlEvent
{
    protected SamlEvent(string name)
    {
        Name = name;
    }

    public string Name { get; set; }
}

/// <summary>
/// Raised when an assertion was issued to a service provider.
/// </summary>
public class SamlTokenIssuedSuccessEvent : SamlEvent
{
    public SamlTokenIssuedSuccessEvent(string clientId, string clientName, string endpoint, string subjectId)
        : base("SAML Token Issued Success")
    {
        ClientId = clientId;
        ClientName = clientName;
        Endpoint = endpoint;
        SubjectId = subjectId;
    }

    public string ClientId { get; set; }

    public string ClientName { get; set; }

    public string Endpoint { get; set; }

    public string SubjectId { get; set; }
}

/// <summary>
/// Raised when no assertion could be issued.
/// </summary>
public class SamlTokenIssuedFailureEvent : SamlEvent
{
    public SamlTokenIssuedFailureEvent(string clientId, string clientName, string endpoint, string subjectId, string error, string errorDescription)
        : base("SAML Token Issued Failure")
    {
        ClientId = clientId;
        ClientName = clientName;
        Endpoint = endpoint;
        SubjectId = subjectId;
        Error = error;
        ErrorDescription = errorDescription;
    }

    public string ClientId { get; set; }

    public string ClientName { get; set; }

    public string Endpoint { get; set; }

    public string SubjectId { get; set; }

    public string Error { get; set; }

    public string ErrorDescription { get; set; }
}

/// <summary>
/// Raised when a SAML endpoint failed with an exception.
/// </summary>
public class SamlUnhandledExceptionEvent : SamlEvent
{
    public SamlUnhandledExceptionEvent(Exception exception)
        : base("SAML Unhandled Exception")
    {
        Exception = exception;
    }

    public Exception Exception { get; }
}
