using System.Text.Json;
using Base.Shared.Services;
using BrameLin.UI.Shared.Features.Sync;
using BrameLin.UI.Shared.Persistence.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;

namespace BrameLin.UI.Shared.Persistence;

/// <summary>
/// The local database. The schema is made by EnsureCreated, not migrations. Callers open one
/// short-lived context per operation through IDbContextFactory, so the context cannot take other
/// services; MauiProgram sets the statics instead.
/// </summary>
public class AppDbContext : DbContext
{
    public static IDatabaseOrchestrator? DatabaseOrchestrator { get; set; }
    public static IConnectivityService? ConnectivityService { get; set; }
    public static SyncCoordinator? SyncCoordinatorService { get; set; }

    public DbSet<User> Users { get; set; }
    public DbSet<Item> Items { get; set; }
    public DbSet<ItemTag> ItemTags { get; set; }
    public DbSet<ItemTagJunction> ItemTagJunctions { get; set; }
    public DbSet<ItemEvent> ItemEvents { get; set; }
    public DbSet<ItemPurchase> ItemPurchases { get; set; }
    public DbSet<ItemQuestion> ItemQuestions { get; set; }
    public DbSet<Follower> Followers { get; set; }

    public AppDbContext(DbContextOptions<AppDbContext> options) : base(options)
    {
    }

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        // Ids are always chosen by the client (a version 7 Guid or the server's id). RowVersion is
        // the server's value or empty, so it is a plain column that SQLite never generates.
        modelBuilder.Entity<User>(user =>
        {
            user.Property(u => u.Id).ValueGeneratedNever();
            user.Property(u => u.AdditionalInformation)
                .HasConversion(
                    v => JsonSerializer.Serialize(v, (JsonSerializerOptions?)null),
                    v => JsonSerializer.Deserialize<Dictionary<string, string>>(v, (JsonSerializerOptions?)null) ?? new Dictionary<string, string>(),
                    new ValueComparer<Dictionary<string, string>>(
                        (a, b) => a == null ? b == null : b != null && a.Count == b.Count && !a.Except(b).Any(),
                        v => v == null ? 0 : v.Aggregate(0, (hash, pair) => HashCode.Combine(hash, pair.Key.GetHashCode(), pair.Value.GetHashCode())),
                        v => v == null ? null! : new Dictionary<string, string>(v)))
                .IsRequired(false);
            user.PrimitiveCollection(u => u.StockingFillers).IsRequired(false);
        });

        modelBuilder.Entity<Item>(item =>
        {
            item.Property(i => i.Id).ValueGeneratedNever();
            item.OwnsOne(i => i.Links, links => links.ToJson());
            item.OwnsOne(i => i.Images, images => images.ToJson());
        });

        modelBuilder.Entity<ItemQuestion>(question =>
        {
            question.Property(q => q.Id).ValueGeneratedNever();
            question.OwnsOne(q => q.Answer, answer => answer.ToJson());
        });

        modelBuilder.Entity<ItemTag>().Property(t => t.Id).ValueGeneratedNever();
        modelBuilder.Entity<ItemTagJunction>().Property(j => j.Id).ValueGeneratedNever();
        modelBuilder.Entity<ItemEvent>().Property(e => e.Id).ValueGeneratedNever();
        modelBuilder.Entity<ItemPurchase>().Property(p => p.Id).ValueGeneratedNever();
        modelBuilder.Entity<Follower>().Property(f => f.Id).ValueGeneratedNever();
    }

    /// <summary>
    /// After a successful save the database is handed to the orchestrator's persistent storage
    /// step. When the save wrote changes still pending upload (New, Updated or Deleted) and the
    /// device is online, a full sync is started without waiting for it: a sync in progress waits
    /// on its own saves, so awaiting it here could deadlock. Saves that only write Synced rows or
    /// remove rows (the sync strategies and page refreshes) start nothing.
    /// </summary>
    public override async Task<int> SaveChangesAsync(bool acceptAllChangesOnSuccess, CancellationToken cancellationToken = default)
    {
        // Read before the save, which resets the entry states.
        var hasPendingUploads = ChangeTracker.Entries<ISyncableEntity>().Any(e =>
            (e.State == EntityState.Added || e.State == EntityState.Modified) &&
            e.Entity.SyncStatus != SyncStatus.Synced);

        var result = await base.SaveChangesAsync(acceptAllChangesOnSuccess, cancellationToken);

        if (DatabaseOrchestrator != null)
        {
            await DatabaseOrchestrator.SyncDatabaseToPersistentStorageAsync();
        }

        if (hasPendingUploads && ConnectivityService?.IsOnline == true && SyncCoordinatorService != null)
        {
            _ = SyncCoordinatorService.SyncAllAsync();
        }

        return result;
    }
}
