/*
 * Defines the EF Core model for dynamic authentication schemes as one set of rows keyed by scheme
 * name, with the handler type stored as its assembly-qualified name string and the serialized
 * options as a required string. The generic context lets a derived row type be stored, while the
 * non-generic context fixes it to the default row type.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

namespace Cydetra.DynamicAuthenticationProviders.EntityFramework
{
    public class AuthenticationSchemeDbContext : AuthenticationSchemeDbContext<SerializedDynamicAuthenticationScheme>
    {
        public AuthenticationSchemeDbContext(DbContextOptions<AuthenticationSchemeDbContext> options)
            : base(options)
        {
        }
    }

    public class AuthenticationSchemeDbContext<TScheme> : DbContext
        where TScheme : SerializedDynamicAuthenticationScheme
    {
        public AuthenticationSchemeDbContext(DbContextOptions options)
            : base(options)
        {
        }

        /// <summary>
        /// Takes the typed options registered for this exact closed context type, which the factory
        /// passes in.
        /// </summary>
        public AuthenticationSchemeDbContext(DbContextOptions<AuthenticationSchemeDbContext<TScheme>> options)
            : base(options)
        {
        }

        public DbSet<TScheme> Schemes { get; set; } = default!;

        /// <inheritdoc />
        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            base.OnModelCreating(modelBuilder);

            modelBuilder.Entity<TScheme>(
                scheme =>
                    {
                        // Converts a Type to its assembly-qualified name on write and resolves it
                        // back with Type.GetType on read, e.g. typeof(Foo) becomes "Ns.Foo, Asm,
                        // Version=…".
                        var converter = new ValueConverter<Type, string>(
                            x => x.AssemblyQualifiedName!,
                            x => Type.GetType(x)!);

                        // Name is the primary key, so each scheme name can be stored only once.
                        scheme.HasKey(x => x.Name);
                        scheme.Property(x => x.HandlerType).IsRequired().HasConversion(converter);
                        scheme.Property(x => x.Options).IsRequired();
                    });
        }
    }
}
