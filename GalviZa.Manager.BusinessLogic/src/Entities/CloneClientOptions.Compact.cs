/*
 * Two flags that choose whether secrets and certificates are included when cloning.
 */
namespace GalviZa.Manager.BusinessLogic.Entities;

public class CloneClientOptions
{
    public bool CloneSecrets { get; set; }
    public bool CloneCerts { get; set; }
}
