/*
 * Import outcome; Created is member 0, so an unset ImportAction defaults to it.
 */
namespace GalviZa.Manager.BusinessLogic.Logic.Services.Import
{
    public enum ImportAction
    {
        Created,
        Updated
    }
}
