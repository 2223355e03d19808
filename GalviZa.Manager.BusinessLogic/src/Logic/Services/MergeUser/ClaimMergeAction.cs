/*
 * Says how to merge one claim type: the claim type and its MergeAction.
 */
namespace GalviZa.Manager.BusinessLogic.Logic.Services.MergeUser;

public class ClaimMergeAction
{
    public string ClaimType { get; set; }
    public MergeAction Action { get; set; }
}
