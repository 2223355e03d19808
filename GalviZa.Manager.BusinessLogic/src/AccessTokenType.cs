/*
 * Names the two forms an access token can take: Jwt, which is the zero default, or Reference.
 */
namespace GalviZa.Manager.BusinessLogic;

public enum AccessTokenType
{
    Jwt,
    Reference
}
