/*
 * Plain data holder: a client id and name plus CloneSecrets and CloneCerts flags, without logic.
 */
namespace GalviZa.Manager.Models
{
    public class CloneClientDto
    {
        public string? ClientId { get; set; }
        public string? ClientName { get; set; }
        public bool CloneSecrets { get; set; }
        public bool CloneCerts { get; set; }
    }
}
