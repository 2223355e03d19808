/*
 * Input for cloning a client: the new identifier and name, and whether secrets and certificates
 * are copied.
 */
using System.Text.Json.Serialization;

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
