/*
 * Describes one imported resource against what already exists: its display data, type and state,
 * the conflicts found, the clients that depend on it, and whether secrets or certificates were
 * present in the import and in the existing resource. ConflictDto pairs a property name with its
 * previous and new values, held as object so a value of any type fits. ImportDependentClient gives
 * a dependent client's display name, identifier, state and optionally the identifier of the
 * existing client.
 */
using GalviZa.Manager.BusinessLogic.Entities.Services;
using System.Collections.Generic;

namespace GalviZa.Manager.BusinessLogic.Entities.Import
{
    public class ImportResourceDto
    {
        public string DisplayName { get; set; }
        public string Identifier { get; set; }
        /// <summary>
        /// Starts as an empty list rather than null, so callers can add conflicts without a null
        /// check.
        /// </summary>
        public List<ImportResourceConflicts> Conflicts { get; set; } = new List<ImportResourceConflicts>();
        public string DisplayType { get; set; }
        public ImportResourceType ResourceType { get; set; }
        public ImportResourceState ResourceState { get; set; }
        public List<ImportDependentClient> DependantClients { get; set; } = new List<ImportDependentClient>();
        public bool HadSecrets { get; set; }
        public bool ExistingHasSecrets { get; set; }
        public bool HadCertificates { get; set; }
        public bool ExistingHasCertificates { get; set; }
    }

    public class ConflictDto
    {
        /// <summary>
        /// Leaves ExistingId null; the four-argument overload below also sets it.
        /// </summary>
        public ConflictDto(string propertyName, object previous, object @new)
        {
            PropertyName = propertyName;
            Previous = previous;
            New = @new;
        }

        public ConflictDto(string propertyName, object previous, object @new, string existingId)
        {
            PropertyName = propertyName;
            Previous = previous;
            New = @new;
            ExistingId = existingId;
        }

        public string PropertyName { get; set; }
        public object Previous { get; set; }
        public object New { get; set; }
        public string ExistingId { get; set; }
    }

    public class ImportDependentClient
    {
        /// <summary>
        /// Leaves ExistingIdentifier null; the four-argument overload also sets it.
        /// </summary>
        public ImportDependentClient(string displayName, string identifier, DependantState state)
        {
            DisplayName = displayName;
            Identifier = identifier;
            State = state;
        }

        public ImportDependentClient(string displayName, string identifier, DependantState state, string existingId)
        {
            DisplayName = displayName;
            Identifier = identifier;
            State = state;
            ExistingIdentifier = existingId;
        }

        public string DisplayName { get; set; }
        public string Identifier { get; set; }
        public string ExistingIdentifier { get; set; }
        public DependantState State { get; set; }
    }
}
