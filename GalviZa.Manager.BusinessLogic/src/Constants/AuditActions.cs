/*
 * Two static classes of string constants: one of action keys and one of outcome descriptions,
 * whose names start with Success, Failure or Import, plus NoChanges. Almost every value is the
 * exact text of its own identifier, whether written as a literal or through nameof; the few
 * exceptions are marked below. Because these are const fields, C# copies each value into every
 * assembly that reads it at compile time. Changing a value therefore reaches those assemblies only
 * after they are rebuilt. Any comparison against these strings is as case-sensitive as the
 * comparer that code chooses.
 */
namespace GalviZa.Manager.BusinessLogic.Constants
{
    /// <summary>
    /// Action keys, grouped by area: claim types, users, settings and clients, roles, protected
    /// resources, scopes, identity resources, WS-Fed, import and export, dynamic authentication,
    /// starter mode, and then APIs and scopes again. Identifiers are verb-first, but the verb's
    /// position varies (GetById... against Get...ById). Search on the area noun rather than on a
    /// fixed pattern.
    /// </summary>
    public static class AuditActions
    {
        /// <summary>
        /// Claim type keys. ActionGetByIdClaimType puts ById before the noun, while client and role
        /// keys put it after (ActionGetClientById, ActionGetRoleById).
        /// </summary>
        public const string ActionCreateClaimType = "ActionCreateClaimType";
        public const string ActionDeleteClaimType = "ActionDeleteClaimType";
        public const string ActionGetClaimType = "ActionGetClaimType";
        /// <summary>
        /// Allowed-values lookup. Its outcome description is SuccessGetAllowedValuesByIdClaimType,
        /// which uses a different word order, so the two cannot be paired by name alone.
        /// </summary>
        public const string ActionGetClaimTypeAllowedValues = "ActionGetClaimTypeAllowedValues";
        public const string ActionGetByIdClaimType = "ActionGetByIdClaimType";
        public const string ActionUpdateClaimType = "ActionUpdateClaimType";
        /// <summary>
        /// User keys run from here to ActionImportUsersFromCsv. They cover CRUD, role assignment,
        /// user claims, apps, sessions, client revocation, password and MFA resets, logins, merging
        /// and reports.
        /// </summary>
        public const string ActionCreateUser = "ActionCreateUser";
        public const string ActionDeleteUser = "ActionDeleteUser";
        /// <summary>
        /// There are two separate lookup keys, by subject and by username. The descriptions class
        /// has only the single SuccessGetUserByIdentifier for lookups by identifier.
        /// </summary>
        public const string ActionGetUserBySubject = "ActionGetUserBySubject";
        public const string ActionGetUserByUsername = "ActionGetUserByUsername";
        public const string ActionGetUser = "ActionGetUser";
        public const string ActionUpdateUser = "ActionUpdateUser";
        public const string ActionUserAssignRole = "ActionUserAssignRole";
        public const string ActionUserUnassignRole = "ActionUserUnassignRole";
        public const string ActionAddUserClaim = "ActionAddUserClaim";
        public const string ActionDeleteUserClaim = "ActionDeleteUserClaim";
        public const string ActionEditUserClaim = "ActionEditUserClaim";
        public const string ActionGetUserApps = "ActionGetUserApps";
        public const string ActionGetUserSessions = "ActionGetUserSessions";
        /// <summary>
        /// Revocation has an all-clients key and a single-client key. The descriptions name them
        /// SuccessRevokeAllClientsFromUser and SuccessRevokeClientFromUser.
        /// </summary>
        public const string ActionUserRevokeAllClients = "ActionUserRevokeAllClients";
        public const string ActionUserRevokeClient = "ActionUserRevokeClient";
        public const string ActionUserResetPassword = "ActionUserResetPassword";
        public const string ActionUserResetMFA = "ActionUserResetMFA";
        public const string ActionGetUserLogins = "ActionGetUserLogins";
        public const string ActionDeleteUserLogin = "ActionDeleteUserLogin";
        /// <summary>
        /// The audit-events read key sits among the user keys, although its description,
        /// SuccessGetAuditEvents, sits with the settings descriptions.
        /// </summary>
        public const string ActionGetAuditEvents = "ActionGetAuditEvents";
        public const string ActionGetUserIsInRole = "ActionGetUserIsInRole";
        public const string ActionCallUserRegistrationWebhook = "ActionCallUserRegistrationWebhook";
        public const string ActionDeleteUserSession = "ActionDeleteUserSession";
        public const string ActionMergeUsers = "ActionMergeUsers";
        public const string ActionGetUsersReports = "ActionGetUsersReports";
        public const string ActionGenerateUsersReports = "ActionGenerateUsersReports";
        /// <summary>
        /// nameof(ActionImportUsersFromCsv) evaluates at compile time to
        /// "ActionImportUsersFromCsv", so the value equals a literal would. A rename by a
        /// refactoring tool updates the value along with the identifier, whereas the literal keys
        /// above would keep their old text.
        /// </summary>
        public const string ActionImportUsersFromCsv = nameof(ActionImportUsersFromCsv);

        /// <summary>
        /// Settings-level keys (access policy, webhook configuration, signing keys) come first,
        /// then client keys from ActionCreateClient on, including secrets, cloning and the SAML
        /// client variants.
        /// </summary>
        public const string ActionGetAccessPolicy = "ActionGetAccessPolicy";
        public const string ActionUpdateAccessPolicy = "ActionUpdateAccessPolicy";
        public const string ActionGetWebhookConfiguration = "ActionGetWebhookConfiguration";
        public const string ActionUpdateWebhookConfiguration = "ActionUpdateWebhookConfiguration";
        public const string ActionGetSigningKeys = "ActionGetSigningKeys";
        public const string ActionDeleteSigningKey = "ActionDeleteSigningKey";
        public const string ActionCreateClient = "ActionCreateClient";
        public const string ActionDeleteClient = "ActionDeleteClient";
        public const string ActionGetClientById = "ActionGetClientById";
        public const string ActionGetClient = "ActionGetClient";
        public const string ActionUpdateClient = "ActionUpdateClient";
        public const string ActionAddClientSecret = "ActionAddClientSecret";
        public const string ActionUpdateClientSecret = "ActionUpdateClientSecret";
        public const string ActionDeleteClientSecret = "ActionDeleteClientSecret";
        public const string ActionCloneClient = "ActionCloneClient";
        /// <summary>
        /// SAML client keys use HTTP-style verbs: Get, Put for the client and its encryption
        /// certificate, Post for the signing certificate, and Delete for each certificate.
        /// </summary>
        public const string ActionGetSamlClientById = "ActionGetSamlClientById";
        public const string ActionPutSamlClientById = "ActionPutSamlClientById";
        public const string ActionPutSamlClientEncryptionCert = "ActionPutSamlClientEncryptionCert";
        public const string ActionPostSamlClientSigningCertificate = "ActionPostSamlClientSigningCertificate";
        public const string ActionDeleteSamlClientEncryptionCert = "ActionDeleteSamlClientEncryptionCert";
        public const string ActionDeleteSamlClientSigningCertificate = "ActionDeleteSamlClientSigningCertificate";
        /// <summary>
        /// User settings keys, followed by role keys from ActionCreateRole to ActionEditRoleClaim.
        /// </summary>
        public const string ActionGetUserSettings = "ActionGetUserSettings";
        public const string ActionUpdateUserSettings = "ActionUpdateUserSettings";
        public const string ActionCreateRole = "ActionCreateRole";
        public const string ActionDeleteRole = "ActionDeleteRole";
        public const string ActionGetRole = "ActionGetRole";
        public const string ActionGetRoleById = "ActionGetRoleById";
        public const string ActionUpdateRole = "ActionUpdateRole";
        /// <summary>
        /// There are three role-membership keys: add one role to many users, a combined
        /// add-or-remove, and remove a role from one user. Callers pick the key that matches the
        /// operation shape.
        /// </summary>
        public const string ActionAddRoleToUsers = "ActionAddRoleToUsers";
        /// <summary>
        /// nameof gives "ActionAddOrRemoveUsersFromRole", identical to the identifier.
        /// </summary>
        public const string ActionAddOrRemoveUsersFromRole = nameof(ActionAddOrRemoveUsersFromRole);
        public const string ActionRemoveRoleFromUser = "ActionRemoveRoleFromUser";
        public const string ActionGetUsersByRole = "ActionGetUsersByRole";
        public const string ActionAddRoleClaim = "ActionAddRoleClaim";
        public const string ActionDeleteRoleClaim = "ActionDeleteRoleClaim";
        public const string ActionEditRoleClaim = "ActionEditRoleClaim";
        public const string ActionCreateProtectedResource = "ActionCreateProtectedResource";
        public const string ActionDeleteProtectedResource = "ActionDeleteProtectedResource";
        public const string ActionGetByIdProtectedResource = "ActionGetByIdProtectedResource";
        public const string ActionGetProtectedResource = "ActionGetProtectedResource";
        public const string ActionUpdateProtectedResource = "ActionUpdateProtectedResource";
        public const string ActionAddSecretProtectedResource = "ActionAddSecretProtectedResource";
        public const string ActionUpdateSecretProtectedResource = "ActionUpdateSecretProtectedResource";
        public const string ActionDeleteSecretProtectedResource = "ActionDeleteSecretProtectedResource";
        public const string ActionAddScopeProtectedResource = "ActionAddScopeProtectedResource";
        public const string ActionUpdateScopeProtectedResource = "ActionUpdateScopeProtectedResource";
        public const string ActionDeleteScopeProtectedResource = "ActionDeleteScopeProtectedResource";
        /// <summary>
        /// Read-only scope keys. The second scope family near the end (ActionCreateScope to
        /// ActionGetAvailableScopes) adds create, update and delete. ActionGetByIdScope here and
        /// ActionGetScopeById there are different strings, so keep whichever a caller already uses.
        /// </summary>
        public const string ActionGetAllScopes = "ActionGetAllScopes";
        public const string ActionGetScopes = "ActionGetScopes";
        public const string ActionGetByIdScope = "ActionGetByIdScope";
        /// <summary>
        /// Identity resource keys, following the same GetById-before-noun pattern as the claim type
        /// keys.
        /// </summary>
        public const string ActionCreateIdentityResource = "ActionCreateIdentityResource";
        public const string ActionDeleteIdentityResource = "ActionDeleteIdentityResource";
        public const string ActionGetByIdIdentityResource = "ActionGetByIdIdentityResource";
        public const string ActionGetIdentityResource = "ActionGetIdentityResource";
        public const string ActionUpdateIdentityResource = "ActionUpdateIdentityResource";
        /// <summary>
        /// WS-Federation relying party keys. ActionUpdateRelyingParty has no WsFed in its name,
        /// unlike its three neighbours, but its value still matches its identifier.
        /// </summary>
        public const string ActionGetWsFedRelyingParty = "ActionGetWsFedRelyingParty";
        public const string ActionGetWsFedRelyingPartyClaimMappings = "ActionGetWsFedRelyingPartyClaimMappings";
        public const string ActionUpdateRelyingParty = "ActionUpdateRelyingParty";
        public const string ActionUpdateWsFedRelyingPartyClaimMappings = "ActionUpdateWsFedRelyingPartyClaimMappings";
        /// <summary>
        /// Export of all or selected clients, then import: validation, the overall import, and
        /// per-item create and update keys.
        /// </summary>
        public const string ActionExportAllClients = "ActionExportAllClients";
        public const string ActionExportSpecifiedClients = "ActionExportSpecifiedClients";
        public const string ActionValidateImport = "ActionValidateImport";
        public const string ActionImport = "ActionImport";
        public const string ActionImportCreate = "ActionImportCreate";
        public const string ActionImportUpdate = "ActionImportUpdate";

        /// <summary>
        /// Dynamic authentication keys: validate, create, update and delete.
        /// </summary>
        public const string ActionValidateDynamicAuthentication = "ActionValidateDynamicAuthentication";
        public const string ActionCreateDynamicAuthentication = "ActionCreateDynamicAuthentication";
        public const string ActionUpdateDynamicAuthentication = "ActionUpdateDynamicAuthentication";
        public const string ActionDeleteDynamicAuthentication = "ActionDeleteDynamicAuthentication";

        /// <summary>
        /// These keys remove the service-provider signing or encryption certificate from a SAML
        /// dynamic authentication. nameof keeps each value equal to its identifier.
        /// </summary>
        public const string ActionRemoveSpSigningCertificateFromSamlDynamicAuthentication = nameof(ActionRemoveSpSigningCertificateFromSamlDynamicAuthentication);
        public const string ActionRemoveSpEncryptionCertificateFromSamlDynamicAuthentication = nameof(ActionRemoveSpEncryptionCertificateFromSamlDynamicAuthentication);

        /// <summary>
        /// Replace keys. The descriptions for these actions use Update...Of rather than
        /// Replace...From.
        /// </summary>
        public const string ActionReplaceSpSigningCertificateFromSamlDynamicAuthentication = nameof(ActionReplaceSpSigningCertificateFromSamlDynamicAuthentication);
        public const string ActionReplaceSpEncryptionCertificateFromSamlDynamicAuthentication = nameof(ActionReplaceSpEncryptionCertificateFromSamlDynamicAuthentication);

        public const string ActionGetBySchemeDynamicAuthentication = nameof(ActionGetBySchemeDynamicAuthentication);
        /// <summary>
        /// Here the value differs from the identifier. ActionGetDynamicAuthentications holds
        /// "ActionGetDynamicAuthentication", without the trailing s, so any code or query that
        /// matches on stored text must use that value.
        /// </summary>
        public const string ActionGetDynamicAuthentications = "ActionGetDynamicAuthentication";

        /// <summary>
        /// Keys for fetching an authority's discovery document and for validating a metadata
        /// address, both written with nameof.
        /// </summary>
        public const string ActionGetDiscoveryDocumentForAuthority = nameof(ActionGetDiscoveryDocumentForAuthority);
        public const string ActionValidateMetadataAddr = nameof(ActionValidateMetadataAddr);

        /// <summary>
        /// Starter mode consent key, followed by API keys (create, update, secret update, delete
        /// and three reads).
        /// </summary>
        public const string ActionConsentToStarterMode = "ActionConsentToStarterMode";
        public const string ActionCreateApi = "ActionCreateApi";
        public const string ActionUpdateApi = "ActionUpdateApi";
        public const string ActionUpdateApiSecret = "ActionUpdateApiSecret";
        public const string ActionDeleteApi = "ActionDeleteApi";
        public const string ActionGetApiByClientId = "ActionGetApiByClientId";
        public const string ActionGetApiByName = "ActionGetApiByName";
        public const string ActionGetApi = "ActionGetApi";
        /// <summary>
        /// Second scope family: create, update, delete and four reads, including available scopes.
        /// See ActionGetAllScopes above for how it differs from the first.
        /// </summary>
        public const string ActionCreateScope = "ActionCreateScope";
        public const string ActionUpdateScope = "ActionUpdateScope";
        public const string ActionDeleteScope = "ActionDeleteScope";
        public const string ActionGetScopeById = "ActionGetScopeById";
        public const string ActionGetScopeByName = "ActionGetScopeByName";
        public const string ActionGetScope = "ActionGetScope";
        public const string ActionGetAvailableScopes = "ActionGetAvailableScopes";
    }

    /// <summary>
    /// Outcome description keys. Their names do not mirror the action keys one-to-one (for example
    /// ActionCloneClient against SuccessClonedClient), and which description goes with which action
    /// is not fixed here.
    /// </summary>
    public static class AuditDescriptions
    {
        /// <summary>
        /// Unlike most entries this is a literal, but it still equals its identifier.
        /// </summary>
        public const string NoChanges = "NoChanges";

        /// <summary>
        /// Generic failures not tied to any one area, as opposed to the area-specific Failure
        /// entries further down.
        /// </summary>
        public const string FailureUnknown = nameof(FailureUnknown);
        public const string FailureUnauthorized = nameof(FailureUnauthorized);

        public const string SuccessCreateClaimType = nameof(SuccessCreateClaimType);
        public const string SuccessDeleteClaimType = nameof(SuccessDeleteClaimType);
        public const string SuccessGetClaimType = nameof(SuccessGetClaimType);
        public const string SuccessGetByIdClaimType = nameof(SuccessGetByIdClaimType);
        public const string SuccessGetAllowedValuesByIdClaimType = nameof(SuccessGetAllowedValuesByIdClaimType);
        public const string SuccessUpdateClaimType = nameof(SuccessUpdateClaimType);
        /// <summary>
        /// A lookup-by-name outcome. Several areas have one (clients, roles, protected resources,
        /// scopes, APIs) alongside their by-id and list outcomes.
        /// </summary>
        public const string SuccessGetClaimTypeByName = nameof(SuccessGetClaimTypeByName);
        public const string SuccessCreateUser = nameof(SuccessCreateUser);

        public const string SuccessDeleteUser = nameof(SuccessDeleteUser);
        public const string SuccessGetUserByIdentifier = nameof(SuccessGetUserByIdentifier);
        public const string SuccessGetUser = nameof(SuccessGetUser);
        public const string SuccessGetUserByCriteria = nameof(SuccessGetUserByCriteria);
        public const string SuccessUpdateUser = nameof(SuccessUpdateUser);
        public const string SuccessUserAssignRole = nameof(SuccessUserAssignRole);
        public const string SuccessUserUnassignRole = nameof(SuccessUserUnassignRole);
        public const string SuccessUserAddClaim = nameof(SuccessUserAddClaim);
        public const string SuccessUserDeleteClaim = nameof(SuccessUserDeleteClaim);
        public const string SuccessUserEditClaim = nameof(SuccessUserEditClaim);
        public const string SuccessGetUserApps = nameof(SuccessGetUserApps);
        public const string SuccessRevokeAllClientsFromUser = nameof(SuccessRevokeAllClientsFromUser);
        public const string SuccessRevokeClientFromUser = nameof(SuccessRevokeClientFromUser);
        public const string SuccessResetUserPassword = nameof(SuccessResetUserPassword);
        public const string SuccessResetUserMFA = nameof(SuccessResetUserMFA);
        public const string SuccessGetUserLogins = nameof(SuccessGetUserLogins);
        public const string SuccessDeleteUserLogin = nameof(SuccessDeleteUserLogin);
        public const string SuccessGetUserIsInRole = nameof(SuccessGetUserIsInRole);
        public const string SuccessDeleteUserServerSideSession = nameof(SuccessDeleteUserServerSideSession);
        public const string SuccessMergeUser = nameof(SuccessMergeUser);
        /// <summary>
        /// Failure entries sit inline next to the matching Success entry (merge here, report
        /// generation below) rather than in a block of their own.
        /// </summary>
        public const string FailureMergeUser = nameof(FailureMergeUser);
        public const string SuccessGetUsersReports = nameof(SuccessGetUsersReports);
        public const string SuccessGenerateUsersReports = nameof(SuccessGenerateUsersReports);
        public const string FailureGenerateUsersReports = nameof(FailureGenerateUsersReports);

        public const string SuccessGetAuditEvents = nameof(SuccessGetAuditEvents);
        public const string SuccessPutAuditEvents = nameof(SuccessPutAuditEvents);
        public const string SuccessGetAccessPolicy = nameof(SuccessGetAccessPolicy);
        public const string SuccessUpdateAccessPolicy = nameof(SuccessUpdateAccessPolicy);
        public const string SuccessGetSigningKeys = nameof(SuccessGetSigningKeys);
        public const string SuccessDeleteSigningKey = nameof(SuccessDeleteSigningKey);
        public const string SuccessCreateClient = nameof(SuccessCreateClient);
        /// <summary>
        /// The client-delete failure for a missing client sits just before the success entry. Roles
        /// and dynamic authentication have the same kind of DoesntExist entry.
        /// </summary>
        public const string FailureDeleteClientDoesntExist = nameof(FailureDeleteClientDoesntExist);
        public const string SuccessDeleteClient = nameof(SuccessDeleteClient);
        public const string SuccessGetClientById = nameof(SuccessGetClientById);
        public const string SuccessGetClients = nameof(SuccessGetClients);
        public const string SuccessGetClientByName = nameof(SuccessGetClientByName);
        public const string SuccessUpdateClient = nameof(SuccessUpdateClient);
        public const string SuccessAddClientSecret = nameof(SuccessAddClientSecret);
        public const string SuccessUpdateClientSecret = nameof(SuccessUpdateClientSecret);
        public const string SuccessDeleteClientSecret = nameof(SuccessDeleteClientSecret);
        public const string SuccessGetUserSettings = nameof(SuccessGetUserSettings);
        public const string SuccessUpdateUserSettings = nameof(SuccessUpdateUserSettings);
        public const string SuccessClonedClient = nameof(SuccessClonedClient);
        public const string SuccessSamlGetClientById = nameof(SuccessSamlGetClientById);
        public const string SuccessSamlPutClientById = nameof(SuccessSamlPutClientById);
        public const string SuccessSamlPutEncryptionCert = nameof(SuccessSamlPutEncryptionCert);
        /// <summary>
        /// Replacing an encryption certificate has its own description, separate from the plain
        /// put, so the two outcomes can be told apart.
        /// </summary>
        public const string SuccessSamlPutEncryptionCertReplace = nameof(SuccessSamlPutEncryptionCertReplace);
        public const string SuccessSamlPostSigningCert = nameof(SuccessSamlPostSigningCert);
        public const string SuccessSamlDeleteSigningCert = nameof(SuccessSamlDeleteSigningCert);
        public const string FailureSamlPutEncryptionCert = nameof(FailureSamlPutEncryptionCert);
        public const string FailureSamlPutSigningCert = nameof(FailureSamlPutSigningCert);
        public const string SuccessCreateRole = nameof(SuccessCreateRole);
        public const string FailureDeleteRoleDoesntExist = nameof(FailureDeleteRoleDoesntExist);
        public const string SuccessGetRoles = nameof(SuccessGetRoles);
        public const string SuccessGetRolesByName = nameof(SuccessGetRolesByName);
        public const string SuccessGetRoleById = nameof(SuccessGetRoleById);
        public const string SuccessUpdateRole = nameof(SuccessUpdateRole);
        public const string SuccessAddRoleToUsers = nameof(SuccessAddRoleToUsers);
        public const string SuccessRemoveRoleFromUsers = nameof(SuccessRemoveRoleFromUsers);
        public const string SuccessSamlDeleteEncryptionCert = nameof(SuccessSamlDeleteEncryptionCert);
        public const string SuccessGetUsersByRole = nameof(SuccessGetUsersByRole);
        public const string SuccessRoleAddClaim = nameof(SuccessRoleAddClaim);
        public const string SuccessRoleDeleteClaim = nameof(SuccessRoleDeleteClaim);
        public const string SuccessRoleEditClaim = nameof(SuccessRoleEditClaim);
        public const string SuccessCreateProtectedResource = nameof(SuccessCreateProtectedResource);
        public const string SuccessDeleteProtectedResource = nameof(SuccessDeleteProtectedResource);
        public const string SuccessGetByIdProtectedResource = nameof(SuccessGetByIdProtectedResource);
        public const string SuccessGetProtectedResourceByName = nameof(SuccessGetProtectedResourceByName);
        public const string SuccessGetProtectedResource = nameof(SuccessGetProtectedResource);
        public const string SuccessUpdateProtectedResource = nameof(SuccessUpdateProtectedResource);
        public const string SuccessAddSecretProtectedResource = nameof(SuccessAddSecretProtectedResource);
        public const string SuccessUpdateSecretProtectedResource = nameof(SuccessUpdateSecretProtectedResource);
        public const string SuccessDeleteSecretProtectedResource = nameof(SuccessDeleteSecretProtectedResource);
        public const string SuccessAddScopeProtectedResource = nameof(SuccessAddScopeProtectedResource);
        public const string SuccessUpdateScopeProtectedResource = nameof(SuccessUpdateScopeProtectedResource);
        public const string SuccessDeleteScopeProtectedResource = nameof(SuccessDeleteScopeProtectedResource);
        public const string SuccessGetAllScopes = nameof(SuccessGetAllScopes);
        public const string SuccessGetScopesByName = nameof(SuccessGetScopesByName);
        public const string SuccessGetByIdScopes = nameof(SuccessGetByIdScopes);
        public const string SuccessCreateIdentityResource = nameof(SuccessCreateIdentityResource);
        public const string SuccessDeleteIdentityResource = nameof(SuccessDeleteIdentityResource);
        public const string SuccessGetByIdIdentityResource = nameof(SuccessGetByIdIdentityResource);
        /// <summary>
        /// The identifiers here are spelt Succes, but the values are spelt Success. The plural
        /// identifier SuccesGetIdentityResources yields the singular "SuccessGetIdentityResource".
        /// Refer to these by identifier in code, and match stored data by value.
        /// </summary>
        public const string SuccesGetIdentityResources = "SuccessGetIdentityResource";
        public const string SuccesGetIdentityResourceByName = "SuccessGetIdentityResourceByName";
        public const string SuccessUpdateIdentityResource = nameof(SuccessUpdateIdentityResource);
        public const string SuccessGetWsFedRelyingParty = nameof(SuccessGetWsFedRelyingParty);
        public const string SuccessExportAllClients = nameof(SuccessExportAllClients);
        public const string SuccessValidatedImport = nameof(SuccessValidatedImport);
        /// <summary>
        /// Import outcomes for created and updated items, one pair for each kind: client, identity
        /// resource, protected resource and claim type. These are the same four kinds as
        /// ImportResourceType.
        /// </summary>
        public const string ImportCreatedClient = nameof(ImportCreatedClient);
        public const string ImportUpdatedClient = nameof(ImportUpdatedClient);
        public const string ImportCreatedIdentityResource = nameof(ImportCreatedIdentityResource);
        public const string ImportUpdatedIdentityResource = nameof(ImportUpdatedIdentityResource);
        public const string ImportCreatedProtectedResource = nameof(ImportCreatedProtectedResource);
        public const string ImportUpdatedProtectedResource = nameof(ImportUpdatedProtectedResource);
        public const string ImportCreatedClaimType = nameof(ImportCreatedClaimType);
        public const string ImportUpdatedClaimType = nameof(ImportUpdatedClaimType);

        /// <summary>
        /// Webhook configuration read has both success and failure descriptions; update has only a
        /// success description.
        /// </summary>
        public const string SuccessGetWebhookConfiguration = nameof(SuccessGetWebhookConfiguration);
        public const string FailureGetWebhookConfiguration = nameof(FailureGetWebhookConfiguration);
        public const string SuccessUpdateWebhookConfiguration = nameof(SuccessUpdateWebhookConfiguration);

        /// <summary>
        /// Dynamic authentication outcomes, with a failure entry when a deleted item does not
        /// exist.
        /// </summary>
        public const string SuccessValidateDynamicAuthentication = nameof(SuccessValidateDynamicAuthentication);
        public const string SuccessCreateDynamicAuthentication = nameof(SuccessCreateDynamicAuthentication);
        public const string SuccessUpdateDynamicAuthentication = nameof(SuccessUpdateDynamicAuthentication);
        public const string SuccessGetDynamicAuthentications = nameof(SuccessGetDynamicAuthentications);
        public const string SuccessGetDynamicAuthenticationByScheme = nameof(SuccessGetDynamicAuthenticationByScheme);
        public const string SuccessDeleteDynamicAuthentication = nameof(SuccessDeleteDynamicAuthentication);
        public const string FailureDeleteDynamicAuthenticationDoesntExist = nameof(FailureDeleteDynamicAuthenticationDoesntExist);

        public const string SuccessRemoveSpSigningCertificateFromSamlDynamicAuthentication = nameof(SuccessRemoveSpSigningCertificateFromSamlDynamicAuthentication);
        public const string SuccessRemoveSpEncryptionCertificateFromSamlDynamicAuthentication = nameof(SuccessRemoveSpEncryptionCertificateFromSamlDynamicAuthentication);

        /// <summary>
        /// Outcomes for the Replace... action keys above, named Update...Of instead.
        /// </summary>
        public const string SuccessUpdateSpSigningCertificateOfSamlDynamicAuthentication = nameof(SuccessUpdateSpSigningCertificateOfSamlDynamicAuthentication);
        public const string SuccessUpdateSpEncryptionCertificateOfSamlDynamicAuthentication = nameof(SuccessUpdateSpEncryptionCertificateOfSamlDynamicAuthentication);

        public const string SuccessConsentToStarterMode = nameof(SuccessConsentToStarterMode);

        /// <summary>
        /// API and second-family scope outcomes, matching ActionCreateApi through
        /// ActionGetAvailableScopes.
        /// </summary>
        public const string SuccessCreateApi = nameof(SuccessCreateApi);
        public const string SuccessDeleteApi = nameof(SuccessDeleteApi);
        public const string SuccessGetApiById = nameof(SuccessGetApiById);
        public const string SuccessGetApis = nameof(SuccessGetApis);
        public const string SuccessGetApiByName = nameof(SuccessGetApiByName);
        public const string SuccessUpdateApi = nameof(SuccessUpdateApi);
        public const string SuccessUpdateApiSecret = nameof(SuccessUpdateApiSecret);
        public const string SuccessCreateScope = nameof(SuccessCreateScope);
        public const string SuccessDeleteScope = nameof(SuccessDeleteScope);
        public const string SuccessGetScopes = nameof(SuccessGetScopes);
        public const string SuccessGetAvailableScopes = nameof(SuccessGetAvailableScopes);
        public const string SuccessGetScopeById = nameof(SuccessGetScopeById);
        public const string SuccessGetScopeByName = nameof(SuccessGetScopeByName);
        public const string SuccessUpdateScope = nameof(SuccessUpdateScope);
    }
}
