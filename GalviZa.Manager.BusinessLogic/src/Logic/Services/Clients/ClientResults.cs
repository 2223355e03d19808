
/*
 * Declares a class with no members and an empty parameterless constructor.
 */
namespace GalviZa.Manager.BusinessLogic.Logic.Services.Clients;

public class ClientResults
{
    public ClientResults()
    {
            
    }
}
