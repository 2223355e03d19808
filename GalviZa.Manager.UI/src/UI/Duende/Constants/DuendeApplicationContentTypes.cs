/*
 * Defines the media-type strings the admin UI uses for its payloads, adding to the base set of
 * application content types. They cover SAML and WS-Federation client creation, the WS-Federation
 * relying party, client export, the import validation and completion requests, and client cloning.
 */
using GalviZa.Manager.Models;

namespace GalviZa.Manager.UI.Duende.Constants
{
    public class DuendeApplicationContentTypes : ApplicationContentTypes
    {
        /// <summary>
        /// Every public constant below is interpolated onto this prefix at compile time, so
        /// CloneClientV1, for example, becomes application/vnd.adminui.clone-client-v1+json.
        /// Changing the prefix changes all of them.
        /// </summary>
        private const string DuendeApplicationBaseContentType = "application/vnd.adminui.";
        public const string NewSamlClientV1 = $"{DuendeApplicationBaseContentType}new-saml-client-v1+json";
        public const string NewWSFedClientV1 = $"{DuendeApplicationBaseContentType}new-wsfed-client-v1+json";
        public const string WSFedRelyingPartyV1 = $"{DuendeApplicationBaseContentType}wsfed-relying-party-v1+json";

        public const string ExportAllClientsContentTypeV3 = $"{DuendeApplicationBaseContentType}export-clients-all-v3+json";
        public const string ExportSpecifiedClientContentTypeV3 = $"{DuendeApplicationBaseContentType}export-specified-clients-v3+json";
        /// <summary>
        /// This value is separate from the two export content types above because it is the value
        /// used in the Accept header for an export.
        /// </summary>
        public const string ExportClientsAcceptHeaderV3 = $"{DuendeApplicationBaseContentType}export-clients-v3+json";

        /// <summary>
        /// Validation has its own request type and its own result type, and both are separate from
        /// the type that completes the import.
        /// </summary>
        public const string ValidateImportV1 = $"{DuendeApplicationBaseContentType}import-clients-validation-v1+json";
        public const string ValidateImportResultV1 = $"{DuendeApplicationBaseContentType}import-clients-validation-result-v1+json";
        public const string CompleteImportV1 = $"{DuendeApplicationBaseContentType}import-clients-v1+json";

        public const string CloneClientV1 = $"{DuendeApplicationBaseContentType}clone-client-v1+json";
    }
}
