using BrameLin.UI.Shared.Features.Item.Mine;
using BrameLin.UI.Shared.Features.Sync;
using BrameLin.UI.Shared.Persistence;
using BrameLin.UI.Shared.Persistence.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace BrameLin.App.Tests;

public class SyncTests
{
    /// <summary>
    /// Sign up, confirm from the mailed link, sign in, and sync: the user's row comes down, and an
    /// item made locally goes up and comes back as the server's row.
    /// </summary>
    [Fact]
    public async Task A_new_user_signs_up_confirms_signs_in_and_syncs_a_local_item_to_the_api()
    {
        await using var app = await AppHarness.Start();
        await using var page = app.Page();
        await app.SignUpAndIn(page, "anna");
        var sync = page.ServiceProvider.GetRequiredService<SyncCoordinator>();
        var first = await sync.SyncAllAsync();
        Assert.True(first.Success, first.Message);
        var itemId = await page.ServiceProvider.GetRequiredService<MineFacade>().CreateItem(new CreateItemCommand { Name = "Kettle", IsPrivate = false, AllowMultiplePurchases = false });

        var result = await sync.SyncAllAsync();

        Assert.True(result.Success, result.Message);
        await using var db = await page.ServiceProvider.GetRequiredService<IDbContextFactory<AppDbContext>>().CreateDbContextAsync();
        Assert.Equal("anna", (await db.Users.SingleAsync()).UserName);
        var item = await db.Items.SingleAsync(i => i.Id == itemId);
        Assert.Equal((SyncStatus.Synced, "Kettle"), (item.SyncStatus, item.Name));
        Assert.NotEmpty(item.RowVersion);
    }
}
