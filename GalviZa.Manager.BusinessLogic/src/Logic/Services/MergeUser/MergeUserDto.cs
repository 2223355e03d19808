/*
 * A merge request: the destination user id, the actions for each claim type, and whether to delete
 * the source user afterwards.
 */
using System.Collections.Generic;

namespace GalviZa.Manager.BusinessLogic.Logic.Services.MergeUser;

public class MergeUserDto
{
    public string DestinationUserId { get; set; }
    public List<ClaimMergeAction> ClaimMergeActions { get; set; }
    public bool DeleteAfterMerge { get; set; }
}
