namespace GalviZa.Manager.BusinessLogic.Configuration;

/// <summary>
/// Password rules for users created through the console (section "PasswordPolicy").
/// </summary>
public class PasswordPolicyOptions
{
}
