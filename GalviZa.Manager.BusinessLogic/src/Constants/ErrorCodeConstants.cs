/*
 * Builds ASP.NET Core Identity IdentityError values, each pairing a stable code with a readable
 * description. The top-level helpers are factories that splice a caller-given field name into the
 * description, so every call returns a new error. The nested DatabaseErrors and ClientErrors
 * classes hold static instances that all callers share.
 */
using Microsoft.AspNetCore.Identity;

namespace GalviZa.Manager.BusinessLogic.Constants;

public static class ErrorCodeConstants
{
    #region Util

    /// <summary>
    /// For example, NullOrEmpty("Name") gives code NullOrEmpty with the description "Name cannot be
    /// null or empty".
    /// </summary>
    public static IdentityError NullOrEmpty(string name) => new() { Code = "NullOrEmpty", Description = name + " cannot be null or empty" };
    public static IdentityError Empty(string name) => new() { Code = "Empty", Description = name + " cannot be empty" };
    /// <summary>
    /// The code string differs from the method name, so code comparisons must match
    /// ElementEmptyOrWhiteSpace.
    /// </summary>
    public static IdentityError ElementNullOrEmpty(string name) => new() { Code = "ElementEmptyOrWhiteSpace", Description = name + " can't contain element that are null or empty" };

    #endregion

    #region DatabaseErrors

    public static class DatabaseErrors
    {
        public static IdentityError SamlCompatibility = new() 
            { 
                Code = "DatabaseSamlCompatibility", 
                Description = "The current state of the connected database is not compatible with the CYDETRA SAML component." 
            };
    }

    #endregion

    #region ClientErrors

    public static class ClientErrors
    {
        public static IdentityError ClientExistsWithId(string clientId) => new()
        {
            Code = "ClientExistsWithId",
            Description = ""
        };

        /// <summary>
        /// These instances are shared, and IdentityError has settable properties, so changing Code
        /// or Description on one changes it for every later use.
        /// </summary>
        public static readonly IdentityError QuotaReached = new()
        {
            Code = "QuotaReached",
            Description = "Application quota reached"
        };

        public static readonly IdentityError ClientNotFound = new()
        {
            Code = "ClientNotFound",
            Description = "Client not found"
        };

        public static readonly IdentityError ClientIdEmpty = new()
        {
            Code = "ClientIdEmpty",
            Description = "Client ID is empty or whitespace"
        };

        public static readonly IdentityError ClonedClientId = new()
        {
            Code = "ClonedClientId",
            Description = "Cloned client ID is empty or whitespace"
        };

        public static readonly IdentityError ClonedClientName = new()
        {
            Code = "ClonedClientName",
            Description = "Cloned client name is empty or whitespace"
        };

        public static readonly IdentityError NewSecretEmpty = new()
        {
            Code = "NewSecretEmpty",
            Description = "New client secret is empty or whitespace"
        };
    }

    #endregion
}
