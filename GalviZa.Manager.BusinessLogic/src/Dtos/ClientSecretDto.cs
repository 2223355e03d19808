/*
 * Carries one client secret as a plain string in Value.
 */
namespace GalviZa.Manager.BusinessLogic.Dtos;

public class ClientSecretDto
{
    public string Value { get; set; }
}
