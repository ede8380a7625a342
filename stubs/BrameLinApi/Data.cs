// Stand-in for the BrameLin back-end server, which this code does not hold: its SQLite store.
using System.Buffers.Binary;
using System.Text.Json;
using BrameLin.Shared.Features._Shared;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

namespace BrameLinApi;

/// <summary>A synced row: its Version changes on every save and goes out as an 8-byte RowVersion.</summary>
public abstract class Row
{
    public Guid Id { get; set; }
    public long Version { get; set; }
    public byte[] RowVersion
    {
        get { var bytes = new byte[8]; BinaryPrimitives.WriteInt64BigEndian(bytes, Version); return bytes; }
    }
}

public class User : Row
{
    public string UserName { get; set; } = "";
    public string Email { get; set; } = "";
    public string PasswordHash { get; set; } = "";
    public bool EmailConfirmed { get; set; }
    public string? EmailToken { get; set; }
    public string? ResetToken { get; set; }
    public string? RefreshToken { get; set; }
    public string FirstName { get; set; } = "";
    public string LastName { get; set; } = "";
    public DateTime Created { get; set; }
    public DateTime LastActive { get; set; }
    public bool Archived { get; set; }
    public DateTime? ArchivedSince { get; set; }
    public DateOnly? Birthday { get; set; }
    public string? Address { get; set; }
    public string? PhoneNumber { get; set; }
    public bool AllowPublicLink { get; set; } = true;
    public bool ApproveFollowers { get; set; }
    public bool HideFromSearch { get; set; }
    public bool HideItemUpdates { get; set; }
    public bool HidePurchasedItems { get; set; }
    public bool HideAge { get; set; }
    public bool ReceiveEmailNotifications { get; set; } = true;
    public bool AgreeToMarketingCommunications { get; set; }
    public bool AgreeToTermsOfUseAndPrivacyPolicy { get; set; }
    public string? ProfilePictureUrl { get; set; }
    public Dictionary<string, string> AdditionalInformation { get; set; } = [];
    public List<string> StockingFillers { get; set; } = [];
}

public class Item : Row
{
    public Guid UserId { get; set; }
    public string Name { get; set; } = "";
    public string? Details { get; set; }
    public bool IsPrivate { get; set; }
    public bool AllowMultiplePurchases { get; set; }
    public List<string> Links { get; set; } = [];
    public List<string> Images { get; set; } = [];
}

public class ItemTag : Row
{
    public Guid UserId { get; set; }
    public string Name { get; set; } = "";
}

public class ItemTagJunction : Row
{
    public Guid ItemId { get; set; }
    public Guid TagId { get; set; }
}

public class ItemEvent : Row
{
    public Guid ItemId { get; set; }
    public DateTime Created { get; set; }
    public ItemEventType EventType { get; set; }
    public string Title { get; set; } = "";
    public string Details { get; set; } = "";
}

public class ItemPurchase : Row
{
    public Guid UserId { get; set; }
    public Guid ItemId { get; set; }
}

public class ItemQuestion : Row
{
    public Guid UserId { get; set; }
    public Guid ItemId { get; set; }
    public string QuestionText { get; set; } = "";
    public DateTime Created { get; set; }
    public string? Answer { get; set; }
    public DateTime? AnswerCreated { get; set; }
}

public class Follower : Row
{
    public Guid BeingFollowedUserId { get; set; }
    public Guid FollowerUserId { get; set; }
    public bool IsApproved { get; set; }
}

/// <summary>The id of a deleted user, item or tag, so their syncs can report it.</summary>
public class Tombstone
{
    public Guid Id { get; set; }
}

/// <summary>A named value kept across restarts (the JWT signing key).</summary>
public class Setting
{
    public string Name { get; set; } = "";
    public string Value { get; set; } = "";
}

public class Db(DbContextOptions<Db> options) : DbContext(options)
{
    private static readonly object VersionGate = new();
    private static long _lastVersion;

    public DbSet<User> Users => Set<User>();
    public DbSet<Item> Items => Set<Item>();
    public DbSet<ItemTag> ItemTags => Set<ItemTag>();
    public DbSet<ItemTagJunction> ItemTagJunctions => Set<ItemTagJunction>();
    public DbSet<ItemEvent> ItemEvents => Set<ItemEvent>();
    public DbSet<ItemPurchase> ItemPurchases => Set<ItemPurchase>();
    public DbSet<ItemQuestion> ItemQuestions => Set<ItemQuestion>();
    public DbSet<Follower> Followers => Set<Follower>();
    public DbSet<Tombstone> Tombstones => Set<Tombstone>();
    public DbSet<Setting> Settings => Set<Setting>();

    protected override void ConfigureConventions(ModelConfigurationBuilder builder)
    {
        // SQLite gives dates back unspecified; everything here is stored as UTC.
        builder.Properties<DateTime>().HaveConversion<UtcConverter>();
    }

    protected override void OnModelCreating(ModelBuilder builder)
    {
        builder.Entity<User>().Property(u => u.UserName).UseCollation("NOCASE");
        builder.Entity<User>().Property(u => u.Email).UseCollation("NOCASE");
        builder.Entity<User>().Property(u => u.AdditionalInformation).HasConversion(
            v => JsonSerializer.Serialize(v, (JsonSerializerOptions?)null),
            v => JsonSerializer.Deserialize<Dictionary<string, string>>(v, (JsonSerializerOptions?)null) ?? new());
        builder.Entity<Setting>().HasKey(s => s.Name);
    }

    public override Task<int> SaveChangesAsync(CancellationToken cancellationToken = default)
    {
        foreach (var entry in ChangeTracker.Entries<Row>())
        {
            if (entry.State is EntityState.Added or EntityState.Modified)
            {
                entry.Entity.Version = NextVersion();
            }
        }
        return base.SaveChangesAsync(cancellationToken);
    }

    private static long NextVersion()
    {
        lock (VersionGate)
        {
            return _lastVersion = Math.Max(_lastVersion + 1, DateTime.UtcNow.Ticks);
        }
    }

    private class UtcConverter() : ValueConverter<DateTime, DateTime>(v => v, v => DateTime.SpecifyKind(v, DateTimeKind.Utc));
}
