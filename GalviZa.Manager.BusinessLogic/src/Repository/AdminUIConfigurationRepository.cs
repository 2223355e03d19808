using GalviZa.Manager.BusinessLogic.Entities.IdentityServer;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;

namespace GalviZa.Manager.BusinessLogic.Repository;

/// <summary>
/// The console's stored settings (table ConfigurationEntries) in the given context. Each call saves
/// at once; a failed save is reported in the result.
/// </summary>
public class AdminUIConfigurationRepository<TContext> : IAdminUIConfigurationRepository
    where TContext : DbContext
{
    private readonly TContext context;

    public AdminUIConfigurationRepository(TContext context)
    {
        this.context = context ?? throw new ArgumentNullException(nameof(context));
    }

    private DbSet<ConfigurationEntry> Entries => context.Set<ConfigurationEntry>();

    public Task<ConfigurationEntry> GetValue(string key)
    {
        // Returns null when no entry has the key.
        return Entries.FirstOrDefaultAsync(x => x.Key == key);
    }

    public async Task<IdentityResult> SetValue(string key, string value)
    {
        var entry = await Entries.FirstOrDefaultAsync(x => x.Key == key);
        if (entry == null)
        {
            Entries.Add(new ConfigurationEntry { Key = key, Value = value });
        }
        else
        {
            entry.Value = value;
        }

        // Only DbUpdateException becomes a failed result. Any other exception from the save
        // reaches the caller.
        try
        {
            await context.SaveChangesAsync();
            return IdentityResult.Success;
        }
        catch (DbUpdateException ex)
        {
            // The error code is the method name, SetValue.
            return IdentityResult.Failed(new IdentityError { Code = nameof(SetValue), Description = ex.Message });
        }
    }

    /// <summary>
    /// A missing key does nothing and saves nothing. Unlike SetValue, save errors here are not
    /// caught and reach the caller.
    /// </summary>
    public async Task DeleteEntry(string key)
    {
        var entry = await Entries.FirstOrDefaultAsync(x => x.Key == key);
        if (entry != null)
        {
            Entries.Remove(entry);
            await context.SaveChangesAsync();
        }
    }
}
