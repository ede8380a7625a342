// Stand-in for the BrameLin back-end server, which this code does not hold: the nightly purge of archived accounts.
using Base.API.Jobs;
using Microsoft.EntityFrameworkCore;

namespace BrameLinApi;

/// <summary>
/// Deletes the accounts archived for two weeks with everything they hold, as the Settings page
/// announces. Runs in JobBase's night window.
/// </summary>
public class ArchivedAccountsJob(IServiceScopeFactory serviceScopeFactory, ILogger<JobBase> logger) : JobBase(serviceScopeFactory, logger)
{
    public static readonly TimeSpan ArchivePeriod = TimeSpan.FromDays(14);

    public override async Task DoWork(object state)
    {
        using var scope = ServiceScopeFactory.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<Db>();
        var cutoff = DateTime.UtcNow - ArchivePeriod;
        foreach (var user in await db.Users.Where(u => u.Archived && u.ArchivedSince <= cutoff).ToListAsync())
        {
            foreach (var item in await db.Items.Where(i => i.UserId == user.Id).ToListAsync()) Scope.RemoveItem(db, item);
            foreach (var tag in await db.ItemTags.Where(t => t.UserId == user.Id).ToListAsync()) Scope.RemoveTag(db, tag);
            db.ItemPurchases.RemoveRange(db.ItemPurchases.Where(p => p.UserId == user.Id));
            db.ItemQuestions.RemoveRange(db.ItemQuestions.Where(q => q.UserId == user.Id));
            db.Followers.RemoveRange(db.Followers.Where(f => f.FollowerUserId == user.Id || f.BeingFollowedUserId == user.Id));
            db.Users.Remove(user);
            db.Tombstones.Add(new Tombstone { Id = user.Id });
            await db.SaveChangesAsync();
            Logger.LogInformation("Deleted the account {UserId}, archived since {ArchivedSince}.", user.Id, user.ArchivedSince);
        }
    }
}
