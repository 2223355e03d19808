using GalviZa.Manager.BusinessLogic.Logic.Services.UserQueries;
using System.Collections.Generic;
using System.Data;

namespace GalviZa.Manager.BusinessLogic.Logic.Identity
{
    /// <summary>
    /// Describes one stored procedure call: its name without schema, its parameters keyed by name
    /// with an explicit DbType, and the strategy that maps its rows to T.
    /// </summary>
    public abstract class StoredProcedureBase<T>
    {
        private readonly string storedProcedureName;

        // MappingStrategy is protected as a derived class is responsible for specifying the correct strategy for the task at hand
        protected internal IStoredProcedureMappingStrategy<T> mappingStrategy;
        public string StoredProcedureName => storedProcedureName;
        public IStoredProcedureMappingStrategy<T> MappingStrategy => mappingStrategy;

        // Access Restricted for encapsulation
        protected internal Dictionary<string, (DbType DbType, object Value)> @params = new Dictionary<string, (DbType DbType, object Value)>();

        // Adding them here for reusability but derived classes should consume this base class for most parameters as they are generic. 
        public const string SearchTermParameterName = "@SearchTerm";
        public const string PageNumberParameterName = "@PageNumber";
        public const string PageSizeParameterName = "@PageSize";

        public const string StateFilterParameterName = "@StateFilter";
        public const string IncludeClaimsParameterName = "@IncludeClaims";

        /// <summary>
        /// Returns the same dictionary, not a copy, so changes made through it change the
        /// parameters that are sent.
        /// </summary>
        public Dictionary<string, (DbType DbType, object Value)> Parameteres => @params;

        /// <summary>
        /// Derived constructors add their parameters after this runs. Dictionary.Add throws if the
        /// same parameter name is added twice.
        /// </summary>
        protected StoredProcedureBase(string storedProcedureName, IStoredProcedureMappingStrategy<T> mappingStrategy)
        {
            this.storedProcedureName = storedProcedureName;
            this.mappingStrategy = mappingStrategy;
        }
    }
}
