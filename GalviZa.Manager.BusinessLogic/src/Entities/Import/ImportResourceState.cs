/*
 * Classifies an imported item as new, a duplicate, or conflicted.
 */
namespace GalviZa.Manager.BusinessLogic.Entities.Import
{
    public enum ImportResourceState
    {
        New,
        Duplicate,
        Conflicted
    }
}
