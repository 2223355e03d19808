namespace GalviZa.Manager.Models;
public class CloneClientDto
{
    /// <summary>
    /// Client Id of the client to clone from
    /// </summary>
    public string? ClientId { get; set; }

    public string? ClientName { get; set; }

    /// <summary>
    /// Clone Secrets and Certificates 
    /// </summary>
    public bool CloneSecrets { get; set; }

    /// <summary>
    /// Deprecated. Left for backwards compatibility only.
    /// </summary>
    public bool CloneCerts { get; set; }
}
