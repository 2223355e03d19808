/*
 * Carries a user's subject, email and username as plain settable strings.
 */
namespace GalviZa.Manager.BusinessLogic.Entities;

/// <summary>
/// Web hook dto.
/// </summary>
public class WebHookDto
{
    public string Subject
    {
        get;
        set;
    }

    public string Email
    {
        get;
        set;
    }

    public string Username
    {
        get;
        set;
    }
}
