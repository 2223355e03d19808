namespace Cydetra.CustomIdentity.Exceptions;

// The store's failures, one type each so that callers can tell them apart.

public class UserNotFoundException : SSOStoreResourceNotFoundException
{
    /// <summary>
    /// Derives from SSOStoreResourceNotFoundException, as RoleNotFoundException and
    /// ClaimTypeNotFoundException do.
    /// </summary>
    public UserNotFoundException(string message = null) : base(message)
    {
    }
}

public class RoleNotFoundException : SSOStoreResourceNotFoundException
{
    public RoleNotFoundException(string message = null) : base(message)
    {
    }
}

public class ClaimTypeNotFoundException : SSOStoreResourceNotFoundException
{
    public ClaimTypeNotFoundException(string message = null) : base(message)
    {
    }
}

/// <summary>
/// Derives straight from SSOStoreException, like every type below, so a not-found catch does not
/// take it.
/// </summary>
public class UserAlreadyExistsException : SSOStoreException
{
    public UserAlreadyExistsException(string message = null) : base(message)
    {
    }
}

public class UserCreationFailureException : SSOStoreException
{
    public UserCreationFailureException(string message = null) : base(message)
    {
    }
}

public class UserUpdateFailureException : SSOStoreException
{
    public UserUpdateFailureException(string message = null) : base(message)
    {
    }
}

public class UserDeletionFailureException : SSOStoreException
{
    public UserDeletionFailureException(string message = null) : base(message)
    {
    }
}

/// <summary>
/// Not related to UserDeletionFailureException, so a catch of one does not take the other.
/// </summary>
public class UserHardDeletionFailureException : SSOStoreException
{
    public UserHardDeletionFailureException(string message = null) : base(message)
    {
    }
}

public class UserQuotaReachedException : SSOStoreException
{
    public UserQuotaReachedException(string message = null) : base(message)
    {
    }
}

public class UsernameValidationException : SSOStoreException
{
    public UsernameValidationException(string message = null) : base(message)
    {
    }
}

public class UserRegistrationException : SSOStoreException
{
    public UserRegistrationException(string message = null) : base(message)
    {
    }
}

public class RemoveUserLoginFailureException : SSOStoreException
{
    public RemoveUserLoginFailureException(string message = null) : base(message)
    {
    }
}

public class AddClaimToUserFailureException : SSOStoreException
{
    public AddClaimToUserFailureException(string message = null) : base(message)
    {
    }
}

/// <summary>
/// Separate from AddClaimToUserFailureException; catch both to handle either the single or the
/// many-claim add.
/// </summary>
public class AddClaimsToUserFailureException : SSOStoreException
{
    public AddClaimsToUserFailureException(string message = null) : base(message)
    {
    }
}

public class ReplaceUserClaimFailureException : SSOStoreException
{
    public ReplaceUserClaimFailureException(string message = null) : base(message)
    {
    }
}

public class RemoveUserClaimFailureException : SSOStoreException
{
    public RemoveUserClaimFailureException(string message = null) : base(message)
    {
    }
}

/// <summary>
/// Separate from RemoveUserClaimFailureException, and neither derives from the other.
/// </summary>
public class RemoveUserClaimsFailureException : SSOStoreException
{
    public RemoveUserClaimsFailureException(string message = null) : base(message)
    {
    }
}

public class DuplicateClaimOnUserException : SSOStoreException
{
    public DuplicateClaimOnUserException(string message = null) : base(message)
    {
    }
}

public class MissingRequiredClaimTypeException : SSOStoreException
{
    public MissingRequiredClaimTypeException(string message = null) : base(message)
    {
    }
}

public class AddUserToRolesFailureException : SSOStoreException
{
    public AddUserToRolesFailureException(string message = null) : base(message)
    {
    }
}

/// <summary>
/// Separate from AddUserToRolesFailureException.
/// </summary>
public class RemoveUserFromRolesFailureException : SSOStoreException
{
    public RemoveUserFromRolesFailureException(string message = null) : base(message)
    {
    }
}

public class ResetUserPasswordFailureException : SSOStoreException
{
    public ResetUserPasswordFailureException(string message = null) : base(message)
    {
    }
}

public class ResetUserMfaFailureException : SSOStoreException
{
    public ResetUserMfaFailureException(string message = null) : base(message)
    {
    }
}

public class GetUserEditableClaimTypesException : SSOStoreException
{
    public GetUserEditableClaimTypesException(string message = null) : base(message)
    {
    }
}

public class GetRequiredClaimTypesException : SSOStoreException
{
    public GetRequiredClaimTypesException(string message = null) : base(message)
    {
    }
}

public class GetClaimTypesThatContainNameException : SSOStoreException
{
    public GetClaimTypesThatContainNameException(string message = null) : base(message)
    {
    }
}

public class GetAllClaimTypesException : SSOStoreException
{
    public GetAllClaimTypesException(string message = null) : base(message)
    {
    }
}

public class ClaimTypeWrongTypeException : SSOStoreException
{
    public ClaimTypeWrongTypeException(string message = null) : base(message)
    {
    }
}

public class EmptyClaimNameException : SSOStoreException
{
    public EmptyClaimNameException(string message = null) : base(message)
    {
    }
}

public class ClaimTypeAlreadyExistsException : SSOStoreException
{
    public ClaimTypeAlreadyExistsException(string message = null) : base(message)
    {
    }
}

public class ClaimTypeCreateException : SSOStoreException
{
    public ClaimTypeCreateException(string message = null) : base(message)
    {
    }
}

public class ClaimTypeDeleteException : SSOStoreException
{
    public ClaimTypeDeleteException(string message = null) : base(message)
    {
    }
}

public class UpdateClaimTypeException : SSOStoreException
{
    public UpdateClaimTypeException(string message = null) : base(message)
    {
    }
}

/// <summary>
/// Not related to CannotUpdateClaimTypeNameException or UpdateClaimTypeException; each needs its
/// own catch.
/// </summary>
public class UpdatingReservedClaimTypeException : SSOStoreException
{
    public UpdatingReservedClaimTypeException(string message = null) : base(message)
    {
    }
}

public class CannotUpdateClaimTypeNameException : SSOStoreException
{
    public CannotUpdateClaimTypeNameException(string message = null) : base(message)
    {
    }
}

/// <summary>
/// Separate from UpdateClaimTypeException, so the single and the bulk update have different
/// catches.
/// </summary>
public class BulkUpdateClaimTypeException : SSOStoreException
{
    public BulkUpdateClaimTypeException(string message = null) : base(message)
    {
    }
}

public class BulkAddClaimTypeException : SSOStoreException
{
    public BulkAddClaimTypeException(string message = null) : base(message)
    {
    }
}

public class InvalidRoleNameException : SSOStoreException
{
    public InvalidRoleNameException(string message = null) : base(message)
    {
    }
}

public class DuplicateRoleNameException : SSOStoreException
{
    public DuplicateRoleNameException(string message = null) : base(message)
    {
    }
}

/// <summary>
/// Not related to InvalidRoleNameException or DuplicateRoleNameException.
/// </summary>
public class ReservedRoleException : SSOStoreException
{
    public ReservedRoleException(string message = null) : base(message)
    {
    }
}

public class RoleCreateFailedException : SSOStoreException
{
    public RoleCreateFailedException(string message = null) : base(message)
    {
    }
}

public class RoleUpdateFailedException : SSOStoreException
{
    public RoleUpdateFailedException(string message = null) : base(message)
    {
    }
}

public class RoleDeleteFailedException : SSOStoreException
{
    public RoleDeleteFailedException(string message = null) : base(message)
    {
    }
}

/// <summary>
/// Like the others, this is an SSOStoreException, so a general store catch takes it.
/// </summary>
public class DatabaseSaveChangesFailureException : SSOStoreException
{
    public DatabaseSaveChangesFailureException(string message = null) : base(message)
    {
    }
}
