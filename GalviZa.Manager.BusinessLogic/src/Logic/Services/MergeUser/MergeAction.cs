/*
 * Merge choices; Ignore is member 0, so an unset MergeAction defaults to it.
 */
namespace GalviZa.Manager.BusinessLogic.Logic.Services.MergeUser
{

    public enum MergeAction
    {
        Ignore,
        Replace,
        Combine
    }

}
