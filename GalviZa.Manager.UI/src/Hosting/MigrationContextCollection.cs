using Microsoft.EntityFrameworkCore;

namespace GalviZa.Manager.Hosting
{
    /// <summary>
    /// The migration contexts a static map made for one store, in the order they are migrated.
    /// </summary>
    public class MigrationContextCollection
    {
        public List<DbContext> Contexts { get; } = new();

        /// <summary>The store's main context: the one its schema is checked against.</summary>
        public DbContext GetFirstCtx() => Contexts.FirstOrDefault();
    }
}
