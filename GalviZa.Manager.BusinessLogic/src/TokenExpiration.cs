/*
 * Chooses Sliding or Absolute token expiration; Sliding is the zero default.
 */
namespace GalviZa.Manager.BusinessLogic;

public enum TokenExpiration
{
    Sliding,
    Absolute
}
