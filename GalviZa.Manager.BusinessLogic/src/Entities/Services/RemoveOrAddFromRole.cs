/*
 * Direction of a role membership change: Remove is 0 and Add is 1.
 */
namespace GalviZa.Manager.BusinessLogic.Entities.Services
{
    public enum RemoveOrAddFromRole
    {
        Remove,
        Add
    }
}
