using System;

/// <summary>
/// A user tried to change a claim whose type is not user-editable (the controllers name it in the
/// global namespace).
/// </summary>
public class NonEditableUserClaimException : Exception
{
    public NonEditableUserClaimException()
        : base("The claim type is not editable by the user")
    {
    }
}
