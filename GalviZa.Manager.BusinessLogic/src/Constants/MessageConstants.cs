/*
 * Holds message text for log entries and results as compile-time constants, which are copied into
 * calling assemblies at build time. Single words and fragments can be joined into messages, and
 * full sentences may carry holes. Braced names such as {SUBJECT} or {ID} are message-template
 * holes, which Microsoft.Extensions.Logging and Serilog fill by argument position, not by name.
 * {0} and {1} are composite-format holes for string.Format. The two kinds do not mix:
 * string.Format throws FormatException on a braced name, while a logger treats {0} as a hole named
 * 0. Combined messages repeat their shorter parts as literal text, so editing a part leaves them
 * unchanged.
 */
namespace GalviZa.Manager.BusinessLogic.Constants;

public class MessageConstants
{


    #region Serilog

    /// <summary>
    /// This is a composite-format string, so string.Format(LoggingProviderSerilog, "Serilog") gives
    /// "Logging Provider: Serilog".
    /// </summary>
    public const string LoggingProviderSerilog = "Logging Provider: {0}";

    #endregion

    #region BaseLogic

    #region Util

    /// <summary>
    /// Verb forms come in sets of base, -ing and past forms where defined. Their case is not
    /// uniform, with Find lowercase and Finding capitalised, so text built from them keeps each
    /// piece's own case.
    /// </summary>
    public const string Deleting = "Deleting";
    public const string Deleted = "Deleted";
    public const string Delete = "Delete";

    public const string Update = "Update";
    public const string Updating = "Updating";
    public const string Updated = "Updated";

    public const string Find = "find";
    public const string Finding = "Finding";

    public const string Get = "Get";
    public const string Getting = "Getting";

    public const string Create = "Create";
    public const string Created = "Created";
    public const string Creating = "Creating";

    public const string Retrieved = "Retrieved";

    public const string Revoke = "Revoke";
    public const string Revoking = "Revoking";
    public const string Revoked = "Revoked";

    /// <summary>
    /// Failed and BadRequest start lowercase, so they read correctly only after a preceding word,
    /// while Cannot and Successfully start uppercase.
    /// </summary>
    public const string Cannot = "Cannot";
    public const string Failed = "failed";
    public const string Successfully = "Successfully";
    public const string BadRequest = "bad request";
    public const string IsNot = "is not";
    public const string IsNull = "is null";

    /// <summary>
    /// These are fixed sentences with no hole for the field name, whereas ErrorCodeConstants has
    /// factories that take the name.
    /// </summary>
    public const string CannotBeNull = "Cannot be null";

    public const string CannotCreate = "Cannot create";
    public const string CannotDelete = "Cannot delete";
    public const string CannotGet = "Cannot get";
    public const string CannotFind = "Cannot find";

    public const string CannotBeEmpty = "Cannot be empty";
    public const string Old = "Old";
    public const string New = "New";

    public const string Type = "Type";
    public const string Value = "Value";
    public const string Model = "Model";

    public const string Importing = "Importing";
    public const string File = "File";
    public const string Contain = "Contain";

    public const string User = "User";
    public const string Users = "Users";
    /// <summary>
    /// Each bare token used as a whole template has one hole, which is filled from the first
    /// argument.
    /// </summary>
    public const string UserIDVariable = "{ID}";
    public const string GettingUsers = "Getting users";
    public const string NullUser = "Null User";

    /// <summary>
    /// IdentifierVariable leaves the kind of identifier open, so one template covers lookups by any
    /// field. The kind name is passed before the value.
    /// </summary>
    public const string IdentifierVariable = "{IdentifierName}";

    public const string Subject = "Subject";
    public const string SubjectVariable = "{SUBJECT}";

    public const string Username = "Username";
    public const string UsernameVariable = "{USERNAME}";

    public const string Email = "Email";
    public const string EmailVariable = "{Email}";

    public const string Claim = "Claim";
    /// <summary>
    /// These four mention whitespace in their text, while the IsNull group further down uses
    /// shorter wording for the same fields.
    /// </summary>
    public const string OldClaimTypeCannotBeNull = "Old claim type cannot be null or whitespace";
    public const string OldClaimValueCannotBeNull = "Old claim value cannot be null or whitespace";
    public const string NewClaimTypeCannotBeNull = "New claim type cannot be null or whitespace";
    public const string NewClaimValueCannotBeNull = "New claim value cannot be null or whitespace";
    public const string ClaimRequired = "A Claim is required";


    public const string Role = "Role";
    public const string Roles = "Roles";
    public const string NoRolesFound = "No roles found";
    public const string RoleNotFound = "Role not found";
    public const string ListOfRolesRequired = "A list of roles is required";
    public const string Administrator = "Administrator";

    public const string Apps = "Apps";

    public const string Client = "Client";
    public const string ClientIDVariable = "{CLIENTID}";
    /// <summary>
    /// With the argument "web", a logger renders ClientAndVariable as "Client web".
    /// </summary>
    public const string ClientAndVariable = "Client {CLIENTID}";

    public const string FailedBadRequest = "failed, bad request";

    /// <summary>
    /// Only the identifier kind is a hole here, and Subject is fixed text in the template.
    /// </summary>
    public const string IdentifierIsNullCannotGet = "{IdentifierName} Cannot get by Subject";

    /// <summary>
    /// Each of these pairs a fixed word with one hole, and the single argument supplies the value.
    /// </summary>
    public const string SubjectAndVariable = "Subject {SUBJECT}";
    public const string UsernameAndVariable = "Username {USERNAME}";
    /// <summary>
    /// The two holes are filled in order, so the arguments "Subject" and "42" render as "Subject
    /// 42".
    /// </summary>
    public const string IdentifierVariableAndVariable = "{IdentifierName} {Identifier}";
    public const string EmailAndVariable = "Email {Email}";

    /// <summary>
    /// The longer subject messages below spell out SubjectIsNull plus a Cannot phrase as literal
    /// text, so they must be edited together with it.
    /// </summary>
    public const string SubjectIsNull = "Subject is null";
    public const string SubjectCannotBeNull = "Subject Cannot be null";
    public const string SubjectIsNullCannotDelete = "Subject is null, Cannot delete";
    public const string SubjectIsNullCannotGet = "Subject is null Cannot get by Subject";

    /// <summary>
    /// The arguments "Email" and "x1" render as "Successfully Retrieved item by Email x1". Swapping
    /// the arguments swaps the text, because holes fill by position.
    /// </summary>
    public const string RetrievedItemByIdentifier = "Successfully Retrieved item by {IdentifierName} {Identifier}";
    public const string RetrievedItemBySubject = "Successfully Retrieved item by Subject {SUBJECT}";
    public const string RetrievedItemByEmail = "Successfully Retrieved item by Email {Email}";

    /// <summary>
    /// UserAndUserID has one hole, for the user id.
    /// </summary>
    public const string UserAndUserID = "User {ID}";
    public const string UserIsNull = "User is null";
    public const string UsernameIsNull = "Username is null";
    public const string UserIsNotAdmin = "User is not Administrator";
    public const string UserCannotBeNull = "UserCannot be null";
    public const string UsernameCannotBeNull = "Username Cannot be null";
    public const string FindingUser = "Finding User";
    public const string SuccessfullyRetrievedUsers = "Successfully Retrieved Users";

    public const string UpdatingUser = "Updating User";
    public const string UpdatedUser = "Updated User";

    public const string CannotUpdateUser = "Cannot Update User";
    public const string CannotCreateUser = "Cannot Create User";
    /// <summary>
    /// The fixed text already states the null user, and the single hole takes the subject.
    /// </summary>
    public const string CannotUpdateUserIsNull = "User is null, Cannot Update User for Subject {SUBJECT}";
    public const string CannotUpdateUserSubjectIsNull = "Subject is null, Cannot Update User";

    public const string DeletingUser = "Deleting User";
    public const string DeletingUserSubject = "Deleting User Subject {SUBJECT}";
    public const string DeletedUserSubject = "Successfully Deleted Subject {SUBJECT}";
    public const string UserIsNullCannotDelete = "User is null, Cannot delete";
    /// <summary>
    /// This equals DeletingUserSubject followed by a space and FailedBadRequest, with the same
    /// single hole.
    /// </summary>
    public const string DeletingUserFailedBadRequest = "Deleting User Subject {SUBJECT} failed, bad request";

    public const string UserIsNullCannotCreate = "User is nullCannot create";
    public const string UsernameIsNullCannotCreate = "Username is null Cannot create";
    public const string CreatingUser = "Creating User";
    public const string CreatingUserAndUserID = "Creating User {ID}";
    /// <summary>
    /// UserSuccessfullyCreated and SuccessfullyCreatedUser hold the same words in a different
    /// order.
    /// </summary>
    public const string UserSuccessfullyCreated = "User Successfully Created";
    public const string SuccessfullyCreatedUser = "Successfully Created User";

    public const string CannotGetUsersRoleIsNull = "Getting Users in Role, Role is is null";
    public const string CannotGetDefaultUser = "Getting default User";
    public const string CannotCreateUserWithNonExistingRole = "Cannot Create User with non-existing Role";
    public const string EmailIsRequiredToCreateAUser = "Email is required to Create a User";

    public const string ImportingUsersFromCsv = "Importing Users from CSV";
    /// <summary>
    /// The CSV import checks are fixed sentences without holes, covering an empty file, a wrong
    /// extension and missing columns.
    /// </summary>
    public const string FileCannotBeEmpty = "File Cannot be empty";
    public const string FileMustBeCsv = "File must be a .csv";
    public const string FileMustContainClaimTypes = "File must Contain Claim Types";
    public const string FileMustContainUsernameOrEmail = "File must Contain Username or Email column";
    /// <summary>
    /// This is a composite hole, so string.Format(SuccessfullyImportedUsers, 12) gives
    /// "Successfully imported 12 from CSV".
    /// </summary>
    public const string SuccessfullyImportedUsers = "Successfully imported {0} from CSV";
    /// <summary>
    /// These two use named holes, so string.Format on them throws FormatException, while through a
    /// logger each takes one argument.
    /// </summary>
    public const string FailedToImportUsers = "failed to import {USERCOUNT} Users";
    public const string ImportUsersFailed = "failed to import users, {REASON}";
    /// <summary>
    /// The two composite holes fill in order, so string.Format(BulkUploadLimitReached, 100, 250)
    /// gives "User upload limit is 100, tried to upload 250".
    /// </summary>
    public const string BulkUploadLimitReached = "User upload limit is {0}, tried to upload {1}";

    public const string SuccessfullyUpdatedUserBySubject = "Successfully Updated User by Subject {SUBJECT}";
    public const string UpdatingUserForSubjectFailedBadRequest = "Updating User for Subject {SUBJECT} failed, bad request";
    public const string FindingUserByIdentifierAndVariable = "Finding User by {IdentifierName} {Identifier}";
    public const string FindingUserBySubjectAndVariable = "Finding User by Subject {SUBJECT}";
    public const string FindingUserByEmailAndVariable = "Finding User by '$Email {Email}'";
    public const string UpdatingUserBySubjectAndVariable = "Updating User by Subject {SUBJECT}";
    public const string UserIsNullCannotGetByUsername = "User is null, Cannot get by Username {USERNAME}";
    public const string UserIsNullCannotGetBySubject = "User is null, Cannot get by Subject {SUBJECT}";

    /// <summary>
    /// Holes fill by position, so the first argument gives the identifier kind and the second gives
    /// its value, whatever the second hole is named.
    /// </summary>
    public const string CannotFindUserWithIdentifier = "Cannot find User with {IdentifierName}: {SUBJECT}";
    public const string CannotFindUserWithSubject = "Cannot find User with Subject: {SUBJECT}";

    public const string SuccessfullyRevokedUserForSubject = "Successfully Revoked User for Subject {SUBJECT}";
    /// <summary>
    /// The two holes fill in order, subject first and then client id.
    /// </summary>
    public const string SuccessfullyRevokedUserClientForSubject = "Successfully Revoked User by Client for Subject {SUBJECT}, Client {CLIENTID}";
    /// <summary>
    /// The two holes fill in order, user id first and then subject.
    /// </summary>
    public const string CannotRevokeUserSubjectIsNull = "Cannot Revoke User {ID}, Subject is null for Subject {SUBJECT}";
    public const string RevokingUserBySubjectFailedBadRequest = "Cannot Revoke User {ID}, bad request for Subject {SUBJECT}";
    /// <summary>
    /// This extends RevokingUserBySubjectFailedBadRequest with a client hole, so three arguments go
    /// in order: user id, subject, client id.
    /// </summary>
    public const string RevokingUserClientBySubjectFailedBadRequest = "Cannot Revoke User {ID}, bad request for Subject {SUBJECT}, Client {CLIENTID}";
    public const string RevokingUserBySubject = "Revoking User for Subject {SUBJECT}";
    /// <summary>
    /// RevokingUserClientBySubject has a single subject hole and no client hole.
    /// </summary>
    public const string RevokingUserClientBySubject = "Revoking User Client for Subject {SUBJECT}";

    public const string CannotResetPasswordModelIsNull = "$Update failed Model is null";

    /// <summary>
    /// Role progress messages come as -ing and past-tense pairs without holes, like the claim
    /// messages further down.
    /// </summary>
    public const string UpdatingRoles = "Updating Roles";
    public const string UpdatedRoles = "Updated Roles";

    public const string CreatingRoles = "Creating Roles";
    public const string CreatedRoles = "Created Roles";

    public const string DeletingRoles = "Deleting Roles";
    public const string DeletedRoles = "Deleted Roles";

    public const string CannotCreateRole = "Cannot Create Role";
    public const string CannotDeleteRole = "Cannot Delete Role";
    public const string CannotCreateRoleUserIsNull = "User is null, Cannot Create Role for Subject {SUBJECT}";
    /// <summary>
    /// This joins NoRolesFound and ListOfRolesRequired with a comma as literal text.
    /// </summary>
    public const string NoRolesFoundRolesRequired = "No roles found, A list of roles is required";
    public const string UpdatingRolesFailedBadRequest = "Updating Roles failed, bad request";
    public const string DeletingRolesFailedBadRequest = "Deleting Roles failed, bad request";
    public const string CreatingRolesFailedBadRequest = "Creating Roles failed, bad request";

    public const string SuccessfullyUpdatedRoles = "Successfully Updated Roles";
    public const string SuccessfullyDeletedRoles = "Successfully Deleted Roles";
    public const string SuccessfullyCreatedRoles = "Successfully Created Roles";

    public const string CannotDeleteRoleUserIsNull = "User is null, Cannot Delete Role for Subject {SUBJECT}";
    public const string NotFoundRoleWithId = "Role not found by {IdentifierName} {Identifier}";
    public const string NotFoundRoleWithName = "Role not found by {IdentifierName} {Identifier}";

    public const string ClaimIsNull = "Claim is null";
    public const string AddingClaim = "Creating Claim";
    public const string AddedClaim = "Created Claim";
    public const string DeletingClaim = "Deleting Claim";
    public const string DeletedClaim = "Deleted Claim";
    public const string UpdatingClaim = "Updating Claim";
    public const string UpdatedClaim = "Updated Claim";

    public const string OldClaimTypeIsNull = "Old Claim Type is null";
    public const string OldClaimValueIsNull = "Old Claim Value is null";
    public const string NewClaimTypeIsNull = "New Claim Type is null";
    public const string NewClaimValueIsNull = "New Claim Value is null";


    public const string CannotCreateClaimIsNull = "Claim is nullCannot create";
    public const string CannotDeleteClaimIsNull = "Claim is nullCannot create";

    public const string CannotCreateClaim = "Cannot Create Claim";
    public const string CannotDeleteClaim = "Cannot Delete Claim";
    public const string CannotDeleteOldClaimTypeIsNull = "Cannot Delete Claim, Old Claim Type is null";
    public const string CannotDeleteOldClaimValueIsNull = "Cannot Delete Claim, Old Claim Value is null";
    public const string CannotDeleteNewClaimTypeIsNull = "Cannot Delete Claim, New Claim Type is null";
    public const string CannotDeleteNewClaimValueIsNull = "Cannot Delete Claim, New Claim Value is null";
    /// <summary>
    /// Each claim failure message for a null user carries one hole, for the subject.
    /// </summary>
    public const string CannotCreateClaimUserIsNull = "User is null, Cannot Create Claim for Subject {SUBJECT}";
    public const string CannotDeleteClaimUserIsNull = "User is null, Cannot Delete Claim for Subject {SUBJECT}";
    public const string AddingClaimFailedBadRequest = "Creating Claim failed, bad request";
    public const string DeletingClaimFailedBadRequest = "Deleting Claim failed, bad request";
    public const string UpdatingClaimFailedBadRequest = "Updating Claim failed, bad request";

    public const string SuccessfullyAddedClaim = "Successfully Created Claim";
    public const string SuccessfullyDeletedClaim = "Successfully Deleted Claim";
    public const string SuccessfullyUpdatedClaim = "Successfully Updated Claim";

    public const string ClaimType = "ClaimType";
    public const string ActionGetClaimType = "Creating ClaimType";
    public const string CreatingClaimType = "Creating ClaimType";
    public const string DeletingClaimType = "Deleting ClaimType";
    public const string UpdatingClaimType = "Updating ClaimType";

    public const string CannotGetAppsSubjectIsNull = "Cannot Get Apps, Subject is null";
    public const string GettingApps = "Getting Apps";
    /// <summary>
    /// The one hole takes the subject whose apps were retrieved.
    /// </summary>
    public const string SuccessfullyRetrievedAppsForSubject = "Successfully Retrieved Apps for Subject {SUBJECT}";

    public const string Merge = "Merge";
    public const string CannotMergeUsersSubjectIsNull = "Cannot Merge Users, Subject is null";
    public const string MergingUsers = "Merging Users";
    /// <summary>
    /// This verbatim string has holes {SUBJECT1} and then {SUBJECT2}. The @ changes nothing here,
    /// since the text holds no backslash or quote.
    /// </summary>
    public const string SuccessfullyMergedUsers = @"Successfully Merge Users {SUBJECT1} into Users {SUBJECT2}";
    /// <summary>
    /// This has the same holes in the same order as the success message, so the subject merged in
    /// comes first and the target subject second.
    /// </summary>
    public const string FailedToMergeUsers = "failed to Merge Subject {SUBJECT1} into Subject {SUBJECT2}";


    public const string Reports = "Reports";
    public const string GettingReports = "Getting Reports";
    /// <summary>
    /// The one hole takes the report name.
    /// </summary>
    public const string GeneratingReport = "Generating report {REPORTNAME}";

    #endregion

    #region Webhook

    public const string CannotUpdateWebhook = "Cannot Update Webhook Configuration";
    public const string CannotGetWebhook = "Cannot Get Webhook Configuration and Unable to Create a default";
    /// <summary>
    /// The text ends with "for user" and has no hole, so the user reference has to be appended or
    /// logged as a separate property.
    /// </summary>
    public const string UserRegistrationWebhookFailure = "Call to user registration webhook for user";

    #endregion

    #region Dynamic Auth

    /// <summary>
    /// DynamicAuthentication has the same value as AuditableResourceType.DynamicAuthentication, and
    /// the other three are plain prefixes without holes.
    /// </summary>
    public const string DynamicAuthentication = "DynamicAuthentication";
    public const string CreatingDynamicAuthentication = "Creating DynamicAuthentication";
    public const string UpdatingDynamicAuthentication = "Updating DynamicAuthentication";
    public const string DeletingDynamicAuthentication = "Deleting DynamicAuthentication";

    #endregion

    #region Starter Mode

    public const string StarterModeConsent = "Starter Mode consent";
    public const string CreatingStarterModeConsent = "Creating Starter Mode consent";
    public const string CannotCreateStarterModeConsent = "Cannot Create Starter Mode consent";
    /// <summary>
    /// This joins UserIsNotAdmin and CannotCreateStarterModeConsent with a comma as literal text.
    /// </summary>
    public const string CannotCreateStarterModeConsentUserIsNotAdmin = "User is not Administrator, Cannot Create Starter Mode consent";

    #endregion

    #endregion
}
