/*
 * Client actions; None is declared first, so it is the enum's default value.
 */
namespace GalviZa.Manager.BusinessLogic.Logic.Services;

public enum ClientAction
{
    None,
    Create,
    Delete
}
