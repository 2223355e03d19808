// Stand-in for the identity server's EF model mappings (Duende IdentityServer, and IdentityServer4 4.x where built with IS4).
using Microsoft.EntityFrameworkCore;
#if IS4
using IdentityServer4.EntityFramework.Entities;
using IdentityServer4.EntityFramework.Options;
#else
using Duende.IdentityServer.EntityFramework.Entities;
using Duende.IdentityServer.EntityFramework.Options;
#endif

#if IS4
namespace IdentityServer4.EntityFramework.Extensions
#else
namespace Duende.IdentityServer.EntityFramework.Extensions
#endif
{
    /// <summary>
    /// Maps the store entities to their tables (under the options' schema): keys, required columns,
    /// maximum lengths, unique indexes and cascade deletes of each owner's child rows.
    /// </summary>
    public static class ModelBuilderExtensions
    {
        public static void ConfigureClientContext(this ModelBuilder modelBuilder, ConfigurationStoreOptions storeOptions)
        {
            var schema = storeOptions?.DefaultSchema;
            modelBuilder.Entity<Client>(client =>
            {
                client.ToTable("Clients", schema);
                client.HasKey(x => x.Id);
                client.Property(x => x.ClientId).HasMaxLength(200).IsRequired();
                client.Property(x => x.ProtocolType).HasMaxLength(200).IsRequired();
                client.Property(x => x.ClientName).HasMaxLength(200);
                client.Property(x => x.ClientUri).HasMaxLength(2000);
                client.Property(x => x.LogoUri).HasMaxLength(2000);
                client.Property(x => x.Description).HasMaxLength(1000);
                client.Property(x => x.FrontChannelLogoutUri).HasMaxLength(2000);
                client.Property(x => x.BackChannelLogoutUri).HasMaxLength(2000);
                client.Property(x => x.ClientClaimsPrefix).HasMaxLength(200);
                client.Property(x => x.PairWiseSubjectSalt).HasMaxLength(200);
                client.Property(x => x.UserCodeType).HasMaxLength(100);
                client.Property(x => x.AllowedIdentityTokenSigningAlgorithms).HasMaxLength(100);
#if !IS4
                client.Property(x => x.InitiateLoginUri).HasMaxLength(2000);
#endif
                client.HasIndex(x => x.ClientId).IsUnique();

                client.HasMany(x => x.AllowedGrantTypes).WithOne(x => x.Client).HasForeignKey(x => x.ClientId).IsRequired().OnDelete(DeleteBehavior.Cascade);
                client.HasMany(x => x.RedirectUris).WithOne(x => x.Client).HasForeignKey(x => x.ClientId).IsRequired().OnDelete(DeleteBehavior.Cascade);
                client.HasMany(x => x.PostLogoutRedirectUris).WithOne(x => x.Client).HasForeignKey(x => x.ClientId).IsRequired().OnDelete(DeleteBehavior.Cascade);
                client.HasMany(x => x.AllowedScopes).WithOne(x => x.Client).HasForeignKey(x => x.ClientId).IsRequired().OnDelete(DeleteBehavior.Cascade);
                client.HasMany(x => x.ClientSecrets).WithOne(x => x.Client).HasForeignKey(x => x.ClientId).IsRequired().OnDelete(DeleteBehavior.Cascade);
                client.HasMany(x => x.Claims).WithOne(x => x.Client).HasForeignKey(x => x.ClientId).IsRequired().OnDelete(DeleteBehavior.Cascade);
                client.HasMany(x => x.IdentityProviderRestrictions).WithOne(x => x.Client).HasForeignKey(x => x.ClientId).IsRequired().OnDelete(DeleteBehavior.Cascade);
                client.HasMany(x => x.AllowedCorsOrigins).WithOne(x => x.Client).HasForeignKey(x => x.ClientId).IsRequired().OnDelete(DeleteBehavior.Cascade);
                client.HasMany(x => x.Properties).WithOne(x => x.Client).HasForeignKey(x => x.ClientId).IsRequired().OnDelete(DeleteBehavior.Cascade);
            });

            modelBuilder.Entity<ClientGrantType>(grantType =>
            {
                grantType.ToTable("ClientGrantTypes", schema);
                grantType.Property(x => x.GrantType).HasMaxLength(250).IsRequired();
                grantType.HasIndex(x => new { x.ClientId, x.GrantType }).IsUnique();
            });

            modelBuilder.Entity<ClientRedirectUri>(redirectUri =>
            {
                redirectUri.ToTable("ClientRedirectUris", schema);
                redirectUri.Property(x => x.RedirectUri).HasMaxLength(400).IsRequired();
                redirectUri.HasIndex(x => new { x.ClientId, x.RedirectUri }).IsUnique();
            });

            modelBuilder.Entity<ClientPostLogoutRedirectUri>(postLogoutRedirectUri =>
            {
                postLogoutRedirectUri.ToTable("ClientPostLogoutRedirectUris", schema);
                postLogoutRedirectUri.Property(x => x.PostLogoutRedirectUri).HasMaxLength(400).IsRequired();
                postLogoutRedirectUri.HasIndex(x => new { x.ClientId, x.PostLogoutRedirectUri }).IsUnique();
            });

            modelBuilder.Entity<ClientScope>(scope =>
            {
                scope.ToTable("ClientScopes", schema);
                scope.Property(x => x.Scope).HasMaxLength(200).IsRequired();
                scope.HasIndex(x => new { x.ClientId, x.Scope }).IsUnique();
            });

            modelBuilder.Entity<ClientSecret>(secret =>
            {
                secret.ToTable("ClientSecrets", schema);
                secret.Property(x => x.Value).HasMaxLength(4000).IsRequired();
                secret.Property(x => x.Type).HasMaxLength(250).IsRequired();
                secret.Property(x => x.Description).HasMaxLength(2000);
            });

            modelBuilder.Entity<ClientClaim>(claim =>
            {
                claim.ToTable("ClientClaims", schema);
                claim.Property(x => x.Type).HasMaxLength(250).IsRequired();
                claim.Property(x => x.Value).HasMaxLength(250).IsRequired();
                claim.HasIndex(x => new { x.ClientId, x.Type, x.Value }).IsUnique();
            });

            modelBuilder.Entity<ClientIdPRestriction>(idPRestriction =>
            {
                idPRestriction.ToTable("ClientIdPRestrictions", schema);
                idPRestriction.Property(x => x.Provider).HasMaxLength(200).IsRequired();
                idPRestriction.HasIndex(x => new { x.ClientId, x.Provider }).IsUnique();
            });

            modelBuilder.Entity<ClientCorsOrigin>(corsOrigin =>
            {
                corsOrigin.ToTable("ClientCorsOrigins", schema);
                corsOrigin.Property(x => x.Origin).HasMaxLength(150).IsRequired();
                corsOrigin.HasIndex(x => new { x.ClientId, x.Origin }).IsUnique();
            });

            modelBuilder.Entity<ClientProperty>(property =>
            {
                property.ToTable("ClientProperties", schema);
                property.Property(x => x.Key).HasMaxLength(250).IsRequired();
                property.Property(x => x.Value).HasMaxLength(2000).IsRequired();
                property.HasIndex(x => new { x.ClientId, x.Key }).IsUnique();
            });
        }

        public static void ConfigureResourcesContext(this ModelBuilder modelBuilder, ConfigurationStoreOptions storeOptions)
        {
            var schema = storeOptions?.DefaultSchema;
            modelBuilder.Entity<IdentityResource>(identityResource =>
            {
                identityResource.ToTable("IdentityResources", schema);
                identityResource.HasKey(x => x.Id);
                identityResource.Property(x => x.Name).HasMaxLength(200).IsRequired();
                identityResource.Property(x => x.DisplayName).HasMaxLength(200);
                identityResource.Property(x => x.Description).HasMaxLength(1000);
                identityResource.HasIndex(x => x.Name).IsUnique();
                identityResource.HasMany(x => x.UserClaims).WithOne(x => x.IdentityResource).HasForeignKey(x => x.IdentityResourceId).IsRequired().OnDelete(DeleteBehavior.Cascade);
                identityResource.HasMany(x => x.Properties).WithOne(x => x.IdentityResource).HasForeignKey(x => x.IdentityResourceId).IsRequired().OnDelete(DeleteBehavior.Cascade);
            });

            modelBuilder.Entity<IdentityResourceClaim>(claim =>
            {
                claim.ToTable("IdentityResourceClaims", schema);
                claim.Property(x => x.Type).HasMaxLength(200).IsRequired();
                claim.HasIndex(x => new { x.IdentityResourceId, x.Type }).IsUnique();
            });

            modelBuilder.Entity<IdentityResourceProperty>(property =>
            {
                property.ToTable("IdentityResourceProperties", schema);
                property.Property(x => x.Key).HasMaxLength(250).IsRequired();
                property.Property(x => x.Value).HasMaxLength(2000).IsRequired();
                property.HasIndex(x => new { x.IdentityResourceId, x.Key }).IsUnique();
            });

            modelBuilder.Entity<ApiResource>(apiResource =>
            {
                apiResource.ToTable("ApiResources", schema);
                apiResource.HasKey(x => x.Id);
                apiResource.Property(x => x.Name).HasMaxLength(200).IsRequired();
                apiResource.Property(x => x.DisplayName).HasMaxLength(200);
                apiResource.Property(x => x.Description).HasMaxLength(1000);
                apiResource.Property(x => x.AllowedAccessTokenSigningAlgorithms).HasMaxLength(100);
                apiResource.HasIndex(x => x.Name).IsUnique();
                apiResource.HasMany(x => x.Secrets).WithOne(x => x.ApiResource).HasForeignKey(x => x.ApiResourceId).IsRequired().OnDelete(DeleteBehavior.Cascade);
                apiResource.HasMany(x => x.Scopes).WithOne(x => x.ApiResource).HasForeignKey(x => x.ApiResourceId).IsRequired().OnDelete(DeleteBehavior.Cascade);
                apiResource.HasMany(x => x.UserClaims).WithOne(x => x.ApiResource).HasForeignKey(x => x.ApiResourceId).IsRequired().OnDelete(DeleteBehavior.Cascade);
                apiResource.HasMany(x => x.Properties).WithOne(x => x.ApiResource).HasForeignKey(x => x.ApiResourceId).IsRequired().OnDelete(DeleteBehavior.Cascade);
            });

            modelBuilder.Entity<ApiResourceSecret>(secret =>
            {
                secret.ToTable("ApiResourceSecrets", schema);
                secret.Property(x => x.Value).HasMaxLength(4000).IsRequired();
                secret.Property(x => x.Type).HasMaxLength(250).IsRequired();
                secret.Property(x => x.Description).HasMaxLength(1000);
            });

            modelBuilder.Entity<ApiResourceScope>(scope =>
            {
                scope.ToTable("ApiResourceScopes", schema);
                scope.Property(x => x.Scope).HasMaxLength(200).IsRequired();
                scope.HasIndex(x => new { x.ApiResourceId, x.Scope }).IsUnique();
            });

            modelBuilder.Entity<ApiResourceClaim>(claim =>
            {
                claim.ToTable("ApiResourceClaims", schema);
                claim.Property(x => x.Type).HasMaxLength(200).IsRequired();
                claim.HasIndex(x => new { x.ApiResourceId, x.Type }).IsUnique();
            });

            modelBuilder.Entity<ApiResourceProperty>(property =>
            {
                property.ToTable("ApiResourceProperties", schema);
                property.Property(x => x.Key).HasMaxLength(250).IsRequired();
                property.Property(x => x.Value).HasMaxLength(2000).IsRequired();
                property.HasIndex(x => new { x.ApiResourceId, x.Key }).IsUnique();
            });

            modelBuilder.Entity<ApiScope>(scope =>
            {
                scope.ToTable("ApiScopes", schema);
                scope.HasKey(x => x.Id);
                scope.Property(x => x.Name).HasMaxLength(200).IsRequired();
                scope.Property(x => x.DisplayName).HasMaxLength(200);
                scope.Property(x => x.Description).HasMaxLength(1000);
                scope.HasIndex(x => x.Name).IsUnique();
                scope.HasMany(x => x.UserClaims).WithOne(x => x.Scope).HasForeignKey(x => x.ScopeId).IsRequired().OnDelete(DeleteBehavior.Cascade);
                scope.HasMany(x => x.Properties).WithOne(x => x.Scope).HasForeignKey(x => x.ScopeId).IsRequired().OnDelete(DeleteBehavior.Cascade);
            });

            modelBuilder.Entity<ApiScopeClaim>(claim =>
            {
                claim.ToTable("ApiScopeClaims", schema);
                claim.Property(x => x.Type).HasMaxLength(200).IsRequired();
                claim.HasIndex(x => new { x.ScopeId, x.Type }).IsUnique();
            });

            modelBuilder.Entity<ApiScopeProperty>(property =>
            {
                property.ToTable("ApiScopeProperties", schema);
                property.Property(x => x.Key).HasMaxLength(250).IsRequired();
                property.Property(x => x.Value).HasMaxLength(2000).IsRequired();
                property.HasIndex(x => new { x.ScopeId, x.Key }).IsUnique();
            });
        }

#if !IS4
        public static void ConfigureIdentityProviderContext(this ModelBuilder modelBuilder, ConfigurationStoreOptions storeOptions)
        {
            modelBuilder.Entity<IdentityProvider>(identityProvider =>
            {
                identityProvider.ToTable("IdentityProviders", storeOptions?.DefaultSchema);
                identityProvider.HasKey(x => x.Id);
                identityProvider.Property(x => x.Scheme).HasMaxLength(200).IsRequired();
                identityProvider.Property(x => x.Type).HasMaxLength(20).IsRequired();
                identityProvider.Property(x => x.DisplayName).HasMaxLength(200);
                identityProvider.HasIndex(x => x.Scheme).IsUnique();
            });
        }
#endif

        public static void ConfigurePersistedGrantContext(this ModelBuilder modelBuilder, OperationalStoreOptions storeOptions)
        {
            var schema = storeOptions?.DefaultSchema;
            modelBuilder.Entity<PersistedGrant>(grant =>
            {
                grant.ToTable("PersistedGrants", schema);
#if IS4
                grant.HasKey(x => x.Key);
#else
                grant.HasKey(x => x.Id);
                grant.HasIndex(x => x.Key).IsUnique();
                grant.HasIndex(x => x.ConsumedTime);
#endif
                grant.Property(x => x.Key).HasMaxLength(200);
                grant.Property(x => x.Type).HasMaxLength(50).IsRequired();
                grant.Property(x => x.SubjectId).HasMaxLength(200);
                grant.Property(x => x.SessionId).HasMaxLength(100);
                grant.Property(x => x.ClientId).HasMaxLength(200).IsRequired();
                grant.Property(x => x.Description).HasMaxLength(200);
                grant.Property(x => x.CreationTime).IsRequired();
                grant.Property(x => x.Data).HasMaxLength(50000).IsRequired();
                grant.HasIndex(x => new { x.SubjectId, x.ClientId, x.Type });
                grant.HasIndex(x => new { x.SubjectId, x.SessionId, x.Type });
                grant.HasIndex(x => x.Expiration);
            });

#if !IS4
            modelBuilder.Entity<Key>(key =>
            {
                key.ToTable("Keys", schema);
                key.HasKey(x => x.Id);
                key.Property(x => x.Algorithm).HasMaxLength(100).IsRequired();
                key.Property(x => x.Data).IsRequired();
            });

            modelBuilder.Entity<ServerSideSession>(session =>
            {
                session.ToTable("ServerSideSessions", schema);
                session.HasKey(x => x.Id);
                session.Property(x => x.Scheme).HasMaxLength(100).IsRequired();
                session.Property(x => x.SubjectId).HasMaxLength(100).IsRequired();
                session.Property(x => x.SessionId).HasMaxLength(100);
                session.Property(x => x.DisplayName).HasMaxLength(100);
                session.HasIndex(x => x.SubjectId);
                session.HasIndex(x => x.SessionId);
                session.HasIndex(x => x.DisplayName);
                session.HasIndex(x => x.Expires);
            });
#endif
        }
    }
}
