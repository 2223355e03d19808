/*
 * Lists actions on a client. None comes first, so it is the default value.
 */
namespace GalviZa.Manager.BusinessLogic.Logic.Services
{
    public enum ClientAction
    {
        None,
        Create,
        Delete
    }
}
