/*
 * Adds nothing to CreateClientDto; it gives WS-Federation client creation its own type.
 */
namespace GalviZa.Manager.Models
{
    public class WsFedCreateClientDto : CreateClientDto
    {
    }
}
