/*
 * Each test starts the app against a live API, works through the app's facades and its Razor pages
 * rendered by bUnit, and then checks rendered markup, rows in the app's local database, or what
 * the API returns. Several tests stop and restart the API and report network changes in between,
 * so that edits are first stored locally and then uploaded. Facades and pages share one page
 * scope, so data written through a facade is what the rendered page later loads.
 */
using System.Net.Http.Json;
using Base.Shared.Services;
using Base.UI.Clients.InternalApiHttpClient;
using Base.UI.Services.AlertService;
using BrameLin.Shared.Features.Item.Mine.Contracts.Responses;
using BrameLin.UI.Shared.Features.Item.Details;
using BrameLin.UI.Shared.Features.Item.Mine;
using BrameLin.UI.Shared.Features.Item.Purchased;
using BrameLin.UI.Shared.Features.Public.Item;
using BrameLin.UI.Shared.Features.Sync;
using BrameLin.UI.Shared.Persistence;
using BrameLin.UI.Shared.Persistence.Entities;
using Bunit;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace BrameLin.App.Tests;

/// <summary>
/// Each test builds its own harness with a fresh data folder, so no state carries over from one
/// test to the next.
/// </summary>
public class ItemTests
{
    /// <summary>
    /// The harness removes the authentication and authorization services from bUnit's container, so
    /// pages that need authorization would not render without the ones this helper registers.
    /// </summary>
    private static BunitContext Browser(AppHarness app, AsyncServiceScope page)
    {
        var browser = app.Browser(page);
        // bUnit's test authorization stands in for the removed services: an authorized user with
        // the role "Standard", which the item pages accept.
        browser.AddAuthorization().SetAuthorized("me").SetRoles("Standard");
        return browser;
    }

    /// <summary>
    /// Changes made offline (an item deleted, a tag renamed, a tag created, a tag linked) survive
    /// opening /Items online, and the page's load takes them to the API; a tag never saved deletes
    /// as "Tag not found.".
    /// </summary>
    [Fact]
    public async Task Items_page_keeps_offline_changes_and_uploads_them()
    {
        // Because of the using declaration, the harness is disposed when the test ends, which
        // shuts down both the API and the app.
        await using var app = await AppHarness.Start();
        await using var page = await app.SignedIn("mia");
        var sync = page.ServiceProvider.GetRequiredService<SyncCoordinator>();
        var mine = page.ServiceProvider.GetRequiredService<MineFacade>();
        var details = page.ServiceProvider.GetRequiredService<DetailsFacade>();
        // Two items and a tag are created and synced while online, so the server already has them
        // before the offline edits change them.
        var kept = await mine.CreateItem(new CreateItemCommand { Name = "Kettle", IsPrivate = false, AllowMultiplePurchases = false });
        var gone = await mine.CreateItem(new CreateItemCommand { Name = "Drum", IsPrivate = false, AllowMultiplePurchases = false });
        var tag = await mine.CreateTag(new CreateTagCommand { Name = "Old" });
        Assert.True((await sync.SyncAllAsync()).Success);

        // The API is stopped first and the network change is reported afterwards; NetworkChanged
        // then asserts that the app sees itself as offline.
        await app.StopApi();
        await app.NetworkChanged(online: false);
        // Each edit from here to the restart is made while offline, so it can only be kept in the
        // local database.
        await details.DeleteItem(gone);
        await mine.UpdateTag(tag, new UpdateTagCommand { Name = "Kitchen" });
        var toys = await mine.CreateTag(new CreateTagCommand { Name = "Toys" });
        await details.UpdateItem(kept, new UpdateItemCommand { Name = "Kettle", Tags = [tag, toys], IsPrivate = false, AllowMultiplePurchases = false });
        var error = await Assert.ThrowsAsync<InvalidOperationException>(() => mine.DeleteTag(Guid.Empty));
        Assert.StartsWith("Tag not found.", error.Message);
        // The API comes back on the same port and data folder, so the user and the earlier uploads
        // are still there.
        app.StartApi();
        await app.NetworkChanged();
        // This polls the page scope's own connectivity service for up to 100 × 100 ms = 10 s.
        for (var i = 0; i < 100 && !page.ServiceProvider.GetRequiredService<IConnectivityService>().IsOnline; i++) await Task.Delay(100);

        using var browser = Browser(app, page);
        // Rendering MinePage runs its load, and that load is what sends the pending offline
        // changes to the API.
        var cut = browser.Render<MinePage>();
        cut.WaitForAssertion(() => Assert.Contains("Kettle", cut.Markup), TimeSpan.FromSeconds(30));
        Assert.DoesNotContain("Drum", cut.Markup);
        // The page starts its upload without the test waiting on it, so the test polls the static
        // coordinator for up to 300 × 100 ms = 30 s.
        for (var i = 0; i < 300 && AppDbContext.SyncCoordinatorService!.IsSyncing; i++) await Task.Delay(100);
        Assert.False(AppDbContext.SyncCoordinatorService!.IsSyncing);
        // The API is asked directly, through the app's internal client, so the assertions check
        // what the server stored rather than the local copy.
        var onServer = await page.ServiceProvider.GetRequiredService<IInternalApiHttpClient>().GetAsync<MinePageResponse>("V1/Features/Item/Mine/GetPage");
        Assert.Equal(["Kettle"], onServer!.Items.Select(i => i.Name));
        Assert.Equal(["Kitchen", "Toys"], onServer.Tags.Select(t => t.Name));
        // The item's tag ids are sorted before comparing, so the check does not depend on the
        // order the server returns them in.
        Assert.Equal([tag, toys], onServer.Items[0].Tags.Order());
    }

    /// <summary>
    /// /ItemDetails opens an item made a moment ago (not yet uploaded); another person purchases it
    /// and the owner unpurchases.
    /// </summary>
    [Fact]
    public async Task Details_page_opens_a_new_item_and_the_owner_unpurchases()
    {
        await using var app = await AppHarness.Start();
        await using var page = await app.SignedIn("mia");
        // The item is only created here; no sync runs before the page opens it.
        var id = await page.ServiceProvider.GetRequiredService<MineFacade>().CreateItem(new CreateItemCommand { Name = "Kettle", IsPrivate = false, AllowMultiplePurchases = false });

        using var browser = Browser(app, page);
        var cut = browser.Render<DetailsPage>(p => p.Add(d => d.ItemId, id));
        // The name input gets its value only after the page's load finishes, so the test waits for
        // the value and not just for the input to appear.
        cut.WaitForAssertion(() => Assert.Equal("Kettle", cut.Find("[data-testid=NameInput]").GetAttribute("value")), TimeSpan.FromSeconds(30));

        // The other user acts straight against the API; EnsureSuccessStatusCode fails the test if
        // the purchase is refused.
        var nils = await app.OtherUser("nils");
        (await nils.PatchAsync($"Public/Item/Purchase/{id}", null)).EnsureSuccessStatusCode();
        var details = page.ServiceProvider.GetRequiredService<DetailsFacade>();
        // The purchase comes from the API, so GetPage has to show it from the server's data.
        Assert.Single((await details.GetPage(id)).Item.PurchasedByUserIds);
        await details.UnpurchaseItem(id);

        Assert.Empty((await details.GetPage(id)).Item.PurchasedByUserIds);
    }

    /// <summary>In the Tags dialog, the row that moves up when a tag is deleted keeps to its own tag.</summary>
    [Fact]
    public async Task Tags_dialog_row_checks_its_own_tag_after_another_is_deleted()
    {
        await using var app = await AppHarness.Start();
        // Only a plain sign-up is used here, with no SignedIn, so no sync runs before the tags are
        // created.
        await using var page = app.Page();
        await app.SignUpAndIn(page, "mia");
        var mine = page.ServiceProvider.GetRequiredService<MineFacade>();
        var apple = await mine.CreateTag(new CreateTagCommand { Name = "Apple" });
        var kept = await mine.CreateTag(new CreateTagCommand { Name = "Kept" });

        using var browser = Browser(app, page);
        // The program's AlertService is registered in bUnit's own container, because the delete
        // flow goes through IAlertService.
        browser.Services.AddScoped<IAlertService, AlertService>();
        var cut = browser.Render<MinePage>();
        // Element ids carry the tag id, so each button and input belongs to one specific tag.
        cut.WaitForElement($"#DeleteTag_Button_{apple}", TimeSpan.FromSeconds(30)).Click();
        // After the delete the rows re-render; the Kept row is then found again by its own id.
        cut.WaitForAssertion(() => Assert.Empty(cut.FindAll($"#DeleteTag_Button_{apple}")));
        // The Kept row's input is cleared and its form submitted; the validation message shows
        // that the form reaches the row bound to the Kept tag.
        cut.Find($"#Tag_Input_{kept}").Change("");
        cut.Find($"#Tag_Input_{kept}").Closest("form")!.Submit();
        cut.WaitForAssertion(() => Assert.Contains("The tag name is required.", cut.Markup));
    }

    /// <summary>/Items/Purchased lists what I purchased, with the owner and the link to the public item.</summary>
    [Fact]
    public async Task Purchased_page_lists_my_purchase_with_its_public_link()
    {
        await using var app = await AppHarness.Start();
        await using var page = app.Page();
        await app.SignUpAndIn(page, "pia");
        var otto = await app.OtherUser("otto");
        // The sync create endpoint takes its id from the caller, so the test makes the id itself.
        var id = Guid.CreateVersion7();
        (await otto.PostAsJsonAsync("V1/Features/Sync/Item/Create", new { id, rowVersion = Array.Empty<byte>(), name = "Lamp", isPrivate = false, allowMultiplePurchases = false, images = Array.Empty<string>(), links = Array.Empty<string>() })).EnsureSuccessStatusCode();
        // The purchase is made as the signed-in app user, through the program's public item
        // facade.
        await page.ServiceProvider.GetRequiredService<ItemFacade>().Purchase(id);

        using var browser = Browser(app, page);
        var cut = browser.Render<PurchasedPage>();

        cut.WaitForAssertion(() => Assert.Contains("Lamp", cut.Markup), TimeSpan.FromSeconds(30));
        // The public link is built from the owner's user name and the item id.
        Assert.Contains($"/Public/otto/{id}", cut.Markup);
        // The owner's display name combines the first and last name given at sign-up.
        Assert.Contains("otto Other", cut.Markup);
    }

    /// <summary>
    /// Local changes not yet uploaded (an item's new name with a tag link removed, a tag renamed, a
    /// tag and an item deleted) survive a refresh from the API before the next sync, as /Items and
    /// /ItemDetails make.
    /// </summary>
    [Fact]
    public async Task A_refresh_before_the_sync_keeps_the_local_changes()
    {
        await using var app = await AppHarness.Start();
        await using var page = await app.SignedIn("mia");
        var sync = page.ServiceProvider.GetRequiredService<SyncCoordinator>();
        var mine = page.ServiceProvider.GetRequiredService<MineFacade>();
        var details = page.ServiceProvider.GetRequiredService<DetailsFacade>();
        var (kettle, drum) = (await mine.CreateItem(new CreateItemCommand { Name = "Kettle", IsPrivate = false, AllowMultiplePurchases = false }), await mine.CreateItem(new CreateItemCommand { Name = "Drum", IsPrivate = false, AllowMultiplePurchases = false }));
        var (red, gone) = (await mine.CreateTag(new CreateTagCommand { Name = "Red" }), await mine.CreateTag(new CreateTagCommand { Name = "Gone" }));
        await details.UpdateItem(kettle, new UpdateItemCommand { Name = "Kettle", Tags = [red], IsPrivate = false, AllowMultiplePurchases = false });
        // The saves above can start a background sync, so the test waits up to 30 s for it to
        // finish before running its own.
        for (var i = 0; i < 300 && sync.IsSyncing; i++) await Task.Delay(100);
        Assert.True((await sync.SyncAllAsync()).Success);

        // The rows as the facades' saves leave them until their upload has run.
        await using (var db = await page.ServiceProvider.GetRequiredService<IDbContextFactory<AppDbContext>>().CreateDbContextAsync())
        {
            // Each update writes the rows directly, bypassing the facades, so no upload runs and
            // the server keeps the old values.
            await db.Items.Where(i => i.Id == kettle).ExecuteUpdateAsync(i => i.SetProperty(x => x.Name, "Teapot").SetProperty(x => x.SyncStatus, SyncStatus.Updated));
            // All junction rows are marked deleted; the only one is the link from Kettle to Red.
            await db.ItemTagJunctions.ExecuteUpdateAsync(j => j.SetProperty(x => x.SyncStatus, SyncStatus.Deleted));
            await db.ItemTags.Where(t => t.Id == red).ExecuteUpdateAsync(t => t.SetProperty(x => x.Name, "Crimson").SetProperty(x => x.SyncStatus, SyncStatus.Updated));
            await db.ItemTags.Where(t => t.Id == gone).ExecuteUpdateAsync(t => t.SetProperty(x => x.SyncStatus, SyncStatus.Deleted));
            await db.Items.Where(i => i.Id == drum).ExecuteUpdateAsync(i => i.SetProperty(x => x.SyncStatus, SyncStatus.Deleted));
        }

        // GetPage refreshes from the API, which still has Kettle with Red, yet the local name and
        // the removed link must win.
        var item = (await details.GetPage(kettle)).Item;
        Assert.Equal(("Teapot", 0), (item.Name, item.Tags.Count));
        // An item marked deleted locally is reported as not found, even though the server still
        // has it.
        await Assert.ThrowsAsync<InvalidOperationException>(() => details.GetPage(drum));
        var list = await mine.GetPage();
        // Gone is left out and Red shows its local name, so the server copy overwrites neither of
        // them.
        Assert.Equal(["Crimson"], list.Tags.Select(t => t.Name));
        Assert.Equal(("Teapot", 0), (Assert.Single(list.Items).Name, list.Items[0].Tags.Count));
    }

    /// <summary>An image link that cannot be downloaded gives an alert on /ItemDetails.</summary>
    [Fact]
    public async Task Details_page_alerts_when_an_image_link_cannot_be_downloaded()
    {
        await using var app = await AppHarness.Start();
        await using var page = await app.SignedIn("mia");
        var id = await page.ServiceProvider.GetRequiredService<MineFacade>().CreateItem(new CreateItemCommand { Name = "Kettle", IsPrivate = false, AllowMultiplePurchases = false });
        // The Alerts helper appends each alert title to this list.
        var alerts = new List<string>();
        using var browser = Browser(app, page);
        // bUnit's own registration is resolved before the fallback page scope, so the page's
        // alerts land in the list.
        browser.Services.AddSingleton<IAlertService>(new Alerts(alerts));
        var cut = browser.Render<DetailsPage>(p => p.Add(d => d.ItemId, id));

        // The link is typed into the image input; it cannot be downloaded.
        cut.WaitForElement("input#ImageLink", TimeSpan.FromSeconds(30)).Change("http://127.0.0.1:9/pic.png");
        // The link's form sits in the details form's markup, so bUnit's parsed page drops its tag.
        var form = cut.FindComponents<EditForm>().Last(f => f.FindAll("input#ImageLink").Count > 0).Instance;
        // OnValidSubmit is invoked directly with the form's EditContext, because bUnit cannot
        // submit the nested form through its tag.
        await cut.InvokeAsync(() => form.OnValidSubmit.InvokeAsync(form.EditContext));

        // Exactly one alert is expected, titled "Error".
        cut.WaitForAssertion(() => Assert.Equal(["Error"], alerts));
    }

    /// <summary>
    /// /Items/Purchased stores two purchases of one owner it has never seen, and a purchase marked
    /// deleted locally that the server still has comes back as it was, not as a second row.
    /// </summary>
    [Fact]
    public async Task Purchased_page_stores_an_unknown_owners_items_and_revives_a_purchase_marked_deleted()
    {
        await using var app = await AppHarness.Start();
        await using var page = app.Page();
        await app.SignUpAndIn(page, "pia");
        var otto = await app.OtherUser("otto");
        // The app's own client sends the purchases as the signed-in user, bypassing
        // PurchasedFacade, so the local database holds neither the items nor their owner yet.
        var api = page.ServiceProvider.GetRequiredService<IInternalApiHttpClient>();
        foreach (var name in new[] { "Lamp", "Vase" })
        {
            var id = Guid.CreateVersion7();
            (await otto.PostAsJsonAsync("V1/Features/Sync/Item/Create", new { id, rowVersion = Array.Empty<byte>(), name, isPrivate = false, allowMultiplePurchases = false, images = Array.Empty<string>(), links = Array.Empty<string>() })).EnsureSuccessStatusCode();
            await api.PatchAsync<object?, string>($"Public/Item/Purchase/{id}", null);
        }
        var purchased = page.ServiceProvider.GetRequiredService<PurchasedFacade>();

        // GetPage fetches both purchases and stores them together with the owner it has not seen
        // before.
        Assert.Equal(["Lamp", "Vase"], (await purchased.GetPage()).Items.Select(i => i.Name));
        await using var db = await page.ServiceProvider.GetRequiredService<IDbContextFactory<AppDbContext>>().CreateDbContextAsync();
        // One local purchase row is marked deleted while the server still has it.
        await db.ItemPurchases.Take(1).ExecuteUpdateAsync(p => p.SetProperty(x => x.SyncStatus, SyncStatus.Deleted));
        await purchased.GetPage();
        // There are still exactly two rows and both are Synced, so the refresh revived the row
        // instead of adding a second one.
        Assert.Equal([SyncStatus.Synced, SyncStatus.Synced], await db.ItemPurchases.Select(p => p.SyncStatus).ToListAsync());
    }
}
