/*
 * Result of a user merge. Succeeded is true when ErrorMessage is null or empty; Success leaves
 * ErrorMessage unset and Error sets it.
 */
namespace GalviZa.Manager.BusinessLogic.Logic.Services.MergeUser;

public class MergeUserResult
{
    public bool Succeeded => string.IsNullOrEmpty(ErrorMessage);
    public string ErrorMessage { get; init; }
        
    public static MergeUserResult Success() => new MergeUserResult();
    public static MergeUserResult Error(string errorMessage) => new MergeUserResult() {ErrorMessage = errorMessage};
}
