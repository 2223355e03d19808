/*
 * Selects Builtin or Custom identity; Builtin is the zero default.
 */
namespace GalviZa.Manager.BusinessLogic.Configuration;

public enum IdentityType
{
    Builtin,
    Custom
}
