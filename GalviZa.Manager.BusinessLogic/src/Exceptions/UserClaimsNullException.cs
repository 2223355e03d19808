using System;

/// <summary>
/// No claims were given for the user (the controllers name it in the global namespace).
/// </summary>
public class UserClaimsNullException : Exception
{
    public UserClaimsNullException()
        : base("The user's claims are missing")
    {
    }
}
