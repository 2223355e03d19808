/*
 * Chooses whether a token may be reused or used only once; ReUse is the zero default.
 */
namespace GalviZa.Manager.BusinessLogic;

public enum TokenUsage
{
    ReUse,
    OneTimeOnly
}
