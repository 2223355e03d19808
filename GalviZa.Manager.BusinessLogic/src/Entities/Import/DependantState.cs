/*
 * Whether a dependency of an imported item is also being imported or already exists.
 */
namespace GalviZa.Manager.BusinessLogic.Entities.Import
{
    public enum DependantState
    {
        Importing,
        Existing
    }
}
