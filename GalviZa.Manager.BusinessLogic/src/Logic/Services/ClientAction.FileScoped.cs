/*
 * Actions on a client; None is first, so it is the default.
 */
namespace GalviZa.Manager.BusinessLogic.Logic.Services;

public enum ClientAction
{
    None,
    Create,
    Delete
}
