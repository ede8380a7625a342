/*
 * Runs the app's facades and bUnit-rendered pages against a running API started by AppHarness,
 * switching the signed-in user inside one service scope to check following, public profiles and
 * public items. The helpers As, Item and Settings each finish with a full sync, so whichever user
 * signs in next reads state the server already has. Some tests act as a second user through a raw
 * HTTP client from OtherUser or IInternalApiHttpClient, so the change reaches the server without
 * passing through this scope's facades. Each test starts its own harness and disposes it, so no
 * state carries between tests.
 */
using Base.UI.Clients.InternalApiHttpClient;
using Base.UI.Services.AlertService;
using BrameLin.Shared.Features.Auth.Contracts.Requests;
using BrameLin.Shared.Features.Public.Item.Contracts.Requests;
using BrameLin.Shared.Features.Settings.Contracts.Requests;
using BrameLin.UI.Shared.Features.Auth._Shared;
using BrameLin.UI.Shared.Features._Shared.Share;
using BrameLin.UI.Shared.Features.Following;
using BrameLin.UI.Shared.Features.Item.Mine;
using BrameLin.UI.Shared.Features.Public.Item;
using BrameLin.UI.Shared.Features.Settings;
using BrameLin.UI.Shared.Features.Sync;
using BrameLin.UI.Shared.Persistence;
using BrameLin.UI.Shared.Persistence.Entities;
using Bunit;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Public = BrameLin.UI.Shared.Features.Public.Profile;

namespace BrameLin.App.Tests;

/// <summary>Following, public profiles and public items between users of one program, one signed in at a time.</summary>
public class SocialTests
{
    /// <summary>
    /// Every facade a test resolves comes from the same scope named page, so facades fetched once
    /// keep working after each As and act for whoever is signed in at the time; GetRequiredService
    /// throws if T is not registered.
    /// </summary>
    private static T Get<T>(AsyncServiceScope page) where T : notnull => page.ServiceProvider.GetRequiredService<T>();

    /// <summary>Signs in and syncs, as the sign-in page does.</summary>
    private static async Task As(AsyncServiceScope page, string user)
    {
        // Every sign-in made through this helper uses the same fixed password.
        await Get<AuthFacade>(page).SignIn(new SignInRequest { UserNameOrEmailAddress = user, Password = "Secret123!" });
        // Syncing straight after sign-in means the steps that follow read data brought down for
        // the new user.
        await Get<SyncCoordinator>(page).SyncAllAsync();
    }

    /// <summary>
    /// The item belongs to whoever is signed in; isPrivate defaults to false, so items are public
    /// unless a test asks otherwise. The sync pushes the item up so other users can find it by the
    /// returned id.
    /// </summary>
    private static async Task<Guid> Item(AsyncServiceScope page, string name, bool isPrivate = false)
    {
        var id = await Get<MineFacade>(page).CreateItem(new CreateItemCommand { Name = name, IsPrivate = isPrivate, AllowMultiplePurchases = false });
        await Get<SyncCoordinator>(page).SyncAllAsync();
        return id;
    }

    /// <summary>
    /// Follower approval is always switched on here, so every follow in these tests starts pending;
    /// the sync makes the server apply the setting before another user looks.
    /// </summary>
    private static async Task Settings(AsyncServiceScope page, bool allowPublicLink)
    {
        await Get<SettingsFacade>(page).UpdateSettings(new UpdateSettingsRequest { AllowPublicLink = allowPublicLink, ApproveFollowers = true });
        await Get<SyncCoordinator>(page).SyncAllAsync();
    }

    /// <summary>
    /// The rendered component is returned so callers can wait on its markup or re-render it with
    /// another UserName.
    /// </summary>
    private static IRenderedComponent<Public.ProfilePage> Profile(BunitContext browser, string userName) =>
        browser.Render<Public.ProfilePage>(p => p.Add(x => x.UserName, userName));

    /// <summary>
    /// One following flow end to end: the page's search validation and its share link when nothing
    /// matches, then follow, approve, unfollow, follow again and reject through FollowingFacade.
    /// </summary>
    [Fact]
    public async Task Following_searches_users_invites_on_no_match_and_approves_rejects_and_unfollows()
    {
        await using var app = await AppHarness.Start();
        await using var page = await app.SignedIn("alice", "bob");
        // alice turns her public link on before bob searches; the facade search at the end of this
        // block expects her as the only match for "ali".
        await As(page, "alice");
        await Settings(page, allowPublicLink: true);
        await As(page, "bob");
        // Resolved once and reused across the user switches below, so each call acts for the user
        // signed in at that moment.
        var following = Get<FollowingFacade>(page);
        using var browser = app.Browser(page);
        // The rendered page sees bob, with the Standard role, as its authorized user.
        browser.AddAuthorization().SetAuthorized("bob").SetRoles("Standard");
        // Registering the real ShareProvider lets the share link below reach JS interop, which
        // VerifyInvoke then checks.
        browser.Services.AddScoped<IShareProvider, ShareProvider>();
        var view = browser.Render<FollowingPage>();
        // Waiting for the form means the page has finished loading before anything is submitted.
        view.WaitForElement("form");

        // An empty search term must produce the required-field message rather than a search.
        view.Find("form").Submit();
        view.WaitForAssertion(() => Assert.Contains("The search term is required.", view.Markup));
        // "zzz" matches no user, so the page shows its no-match text and the javascript:void(0)
        // link used to share an invitation.
        view.Find("input#SearchUsersModal_SearchTerm").Input("zzz");
        view.Find("form").Submit();
        view.WaitForAssertion(() => Assert.Contains("No users matching your search were found.", view.Markup));
        view.Find("a[href='javascript:void(0)']").Click();
        view.WaitForAssertion(() => browser.JSInterop.VerifyInvoke("jsinterop.share.shareText"));
        Assert.Equal("alice", Assert.Single(await following.SearchUsers("ali")).UserName);

        // Because alice approves followers, this follow starts unapproved.
        await Get<Public.ProfileFacade>(page).FollowUser("alice");
        await As(page, "alice");
        // As alice, GetPage lists bob as her single follower, still pending.
        var pending = Assert.Single((await following.GetPage()).Followers);
        Assert.False(pending.IsApproved);
        await following.ApproveFollower(pending.Id);
        // Reading the followers again after approval must show the same single follower, now
        // approved.
        Assert.True(Assert.Single((await following.GetFollowers()).Followers).IsApproved);

        await As(page, "bob");
        // Once alice has approved, bob's followings list her.
        Assert.Equal("alice", Assert.Single((await following.GetPage()).Followings).UserName);
        await following.UnfollowUser("alice");
        Assert.Empty((await following.GetFollowings()).Followings);

        // Following again after the unfollow creates a new pending request, which alice rejects; a
        // rejected follower is removed from her list rather than kept as unapproved.
        await Get<Public.ProfileFacade>(page).FollowUser("alice");
        await As(page, "alice");
        await following.RejectFollower(Assert.Single((await following.GetPage()).Followers).Id);
        Assert.Empty((await following.GetFollowers()).Followers);
    }

    /// <summary>/Following takes the server's word on load: a follow the other user has ended is gone.</summary>
    [Fact]
    public async Task Following_page_drops_a_follow_the_other_user_ended()
    {
        await using var app = await AppHarness.Start();
        await using var page = await app.SignedIn("bob");
        // A client acting as alice over HTTP, so her follow and unfollow happen on the server and
        // not through bob's scope.
        var alice = await app.OtherUser("alice");
        (await alice.PostAsync("V1/Features/Following/FollowUser?userName=bob", null)).EnsureSuccessStatusCode();
        // Loading once while alice still follows puts her on bob's page, so the render below tests
        // that a follow already seen is dropped.
        Assert.Equal("alice", Assert.Single((await Get<FollowingFacade>(page).GetPage()).Followers).UserName);
        (await alice.PostAsync("V1/Features/Following/UnfollowUser?userName=bob", null)).EnsureSuccessStatusCode();

        using var browser = app.Browser(page);
        browser.AddAuthorization().SetAuthorized("bob").SetRoles("Standard");
        var view = browser.Render<FollowingPage>();
        view.WaitForElement("form");
        // After alice unfollows on the server, the freshly loaded page must not mention her at
        // all.
        Assert.DoesNotContain("alice", view.Markup);
    }

    /// <summary>
    /// alice approves followers and follows bob herself: that grants bob nothing on her page. Pending, bob sees
    /// the pending text; approved, her private item and about me. Signed out, a hidden or unknown user shows the message.
    /// </summary>
    [Fact]
    public async Task A_public_profile_shows_a_viewer_what_the_follow_allows()
    {
        await using var app = await AppHarness.Start();
        // The steps before the first As run as alice, whose page the checks below expect to hold
        // Kettle and Diary.
        await using var page = await app.SignedIn("bob", "alice");
        await Settings(page, allowPublicLink: true);
        await Item(page, "Kettle");
        await Item(page, "Diary", isPrivate: true);
        // alice following bob is the follow the summary says grants bob nothing on her page.
        await Get<Public.ProfileFacade>(page).FollowUser("bob");
        await As(page, "bob");
        var profile = Get<Public.ProfileFacade>(page);
        using var browser = app.Browser(page);

        // With no follow of his own, bob is not approved and sees only the public Kettle; the
        // private Diary is hidden.
        var stranger = await profile.GetPage("alice");
        Assert.False(stranger.IsApproved);
        Assert.Equal("Kettle", Assert.Single(stranger.Items!).Name);
        await profile.FollowUser("alice");
        // After bob's request, still pending, the rendered profile shows the pending text.
        var pending = Profile(browser, "alice");
        pending.WaitForAssertion(() => Assert.Contains("but they have not approved your follow request yet.", pending.Markup));

        await As(page, "alice");
        // bob is alice's only follower, so the single pending entry is his request.
        await Get<FollowingFacade>(page).ApproveFollower(Assert.Single((await Get<FollowingFacade>(page).GetPage()).Followers).Id);
        // Turning the public link off after approving checks that an approved follower still sees
        // the profile without it.
        await Settings(page, allowPublicLink: false);
        await As(page, "bob");
        var approved = await profile.GetPage("alice");
        Assert.True(approved.IsApproved);
        Assert.NotNull(approved.AboutMe);
        // Order() makes the check independent of the order items come back in; being approved, bob
        // now also sees the private Diary and the about-me text.
        Assert.Equal(["Diary", "Kettle"], approved.Items!.Select(i => i.Name).Order());

        // After signing out and syncing no one is signed in; with alice's public link off, her
        // profile must look the same as a user who does not exist.
        await Get<AuthFacade>(page).SignOutUser();
        await Get<SyncCoordinator>(page).SyncAllAsync();
        foreach (var hidden in new[] { Profile(browser, "alice"), Profile(browser, "nobody") })
            hidden.WaitForAssertion(() => Assert.Contains("This user either does not exist, or has not permitted public viewing of their list.", hidden.Markup));
    }

    [Fact]
    public async Task A_public_item_is_purchased_and_unpurchased_only_by_its_purchaser_and_takes_questions_the_owner_answers()
    {
        await using var app = await AppHarness.Start();
        // Kettle is created before any As and is later answered by alice as its owner.
        await using var page = await app.SignedIn("carol", "bob", "alice");
        var kettle = await Item(page, "Kettle");
        await As(page, "bob");
        // bob's id is read so the purchase list can be compared with it exactly.
        var bob = (await Get<AuthFacade>(page).GetSignedInUserId())!.Value;
        var items = Get<ItemFacade>(page);
        await items.Purchase(kettle);
        Assert.Equal([bob], (await items.GetPage(kettle))!.Item.PurchasedByUserIds);
        await items.CreateItemQuestion(new CreateQuestionRequest { ItemId = kettle, QuestionText = "Which colour?" });

        await As(page, "carol");
        // carol never bought the item, so Unpurchase throws with "Forbidden" in its message;
        // ThrowsAnyAsync accepts any exception type.
        Assert.Contains("Forbidden", (await Assert.ThrowsAnyAsync<Exception>(() => items.Unpurchase(kettle))).Message);

        await As(page, "alice");
        // As the owner, alice sees bob's single question.
        var question = Assert.Single((await items.GetPage(kettle))!.Item.Questions);
        // The answer names both the question and the item it belongs to.
        await items.CreateItemQuestionAnswer(new CreateQuestionAnswerRequest { QuestionId = question.Id, ItemId = kettle, AnswerText = "Blue" });
        Assert.Equal("Blue", Assert.Single((await items.GetPage(kettle))!.Item.Questions).Answer!.Text);
        // Deleting the question removes it from the item page along with its answer.
        await items.DeleteItemQuestion(question.Id);
        Assert.Empty((await items.GetPage(kettle))!.Item.Questions);

        await As(page, "bob");
        // bob, the purchaser, may unpurchase, and the purchase list is then empty.
        await items.Unpurchase(kettle);
        Assert.Empty((await items.GetPage(kettle))!.Item.PurchasedByUserIds);
    }

    /// <summary>A purchase withdrawn since the public profile was last stored no longer shows there.</summary>
    [Fact]
    public async Task The_public_profile_drops_a_withdrawn_purchase()
    {
        await using var app = await AppHarness.Start();
        await using var page = await app.SignedIn("alice", "carol");
        var kettle = await Item(page, "Kettle");
        // bob acts only over HTTP, so his purchase and unpurchase reach the server without this
        // device's involvement.
        var bob = await app.OtherUser("bob");
        (await bob.PatchAsync($"Public/Item/Purchase/{kettle}", null)).EnsureSuccessStatusCode();
        await As(page, "alice");
        var profile = Get<Public.ProfileFacade>(page);
        // alice's first read of carol's profile shows bob's one purchase on Kettle.
        Assert.Single(Assert.Single((await profile.GetPage("carol")).Items!).PurchasedByUserIds);
        (await bob.PatchAsync($"Public/Item/Unpurchase/{kettle}", null)).EnsureSuccessStatusCode();

        // The second read, after bob unpurchases on the server, must replace the purchase list
        // shown earlier rather than keep it.
        Assert.Empty(Assert.Single((await profile.GetPage("carol")).Items!).PurchasedByUserIds);
    }

    /// <summary>A purchase marked deleted locally (not yet synced) no longer counts on either public page.</summary>
    [Fact]
    public async Task The_public_pages_do_not_count_a_purchase_marked_deleted()
    {
        await using var app = await AppHarness.Start();
        await using var page = await app.SignedIn("bob", "alice");
        var kettle = await Item(page, "Kettle");
        await As(page, "bob");
        await Get<ItemFacade>(page).Purchase(kettle);
        // The purchase row is marked Deleted straight in the local database, as an unpurchase
        // waiting to sync would leave it.
        await using (var db = await Get<IDbContextFactory<AppDbContext>>(page).CreateDbContextAsync())
        {
            (await db.ItemPurchases.SingleAsync()).SyncStatus = SyncStatus.Deleted;
            await db.SaveChangesAsync();
        }
        // With the API stopped and the app told it is offline, both pages read local data only, so
        // the Deleted row must be left out there.
        await app.StopApi();
        await app.NetworkChanged(online: false);

        Assert.Empty((await Get<ItemFacade>(page).GetPage(kettle))!.Item.PurchasedByUserIds);
        Assert.Empty(Assert.Single((await Get<Public.ProfileFacade>(page).GetPage("alice")).Items!).PurchasedByUserIds);
    }

    /// <summary>On a new device, /Following stores a user who both follows and is followed once, in both lists.</summary>
    [Fact]
    public async Task Following_page_lists_a_mutual_follow_new_to_this_device()
    {
        await using var app = await AppHarness.Start();
        await using var page = await app.SignedIn("bob");
        var alice = await app.OtherUser("alice");
        (await alice.PostAsync("V1/Features/Following/FollowUser?userName=bob", null)).EnsureSuccessStatusCode();
        // bob's follow of alice goes straight through the HTTP client, bypassing FollowingFacade,
        // so neither side of the mutual follow has been loaded on this device before GetPage.
        await Get<IInternalApiHttpClient>(page).PostAsync<object>("V1/Features/Following/FollowUser?userName=alice");

        var following = await Get<FollowingFacade>(page).GetPage();

        // The tuple checks both lists in one assertion; each must hold alice exactly once.
        Assert.Equal(("alice", "alice"), (Assert.Single(following.Followings).UserName, Assert.Single(following.Followers).UserName));
    }

    /// <summary>
    /// The public profile page shows the user its route names when that changes, and drops a follow
    /// ended on another device.
    /// </summary>
    [Fact]
    public async Task A_public_profile_follows_its_route_and_the_servers_follow()
    {
        await using var app = await AppHarness.Start();
        await using var page = await app.SignedIn("carol", "alice");
        await Item(page, "Kettle");
        await As(page, "carol");
        await Item(page, "Drum");
        // bob is a new user here, viewing alice's profile after following her.
        await app.SignUpAndIn(page, "bob");
        await Get<Public.ProfileFacade>(page).FollowUser("alice");
        using var browser = app.Browser(page);
        var view = Profile(browser, "alice");
        view.WaitForAssertion(() => Assert.Contains("Kettle", view.Markup));

        // Changing only the route parameter must make the same component load carol's profile:
        // Drum appears and Kettle is gone.
        view.Render(p => p.Add(x => x.UserName, "carol"));

        view.WaitForAssertion(() => Assert.Contains("Drum", view.Markup));
        Assert.DoesNotContain("Kettle", view.Markup);
        // The unfollow goes over HTTP as if from another device; GetPage must then report
        // IsFollowing as false, following the server.
        await Get<IInternalApiHttpClient>(page).PostAsync<object>("V1/Features/Public/Profile/UnfollowUser?userName=alice");
        Assert.False((await Get<Public.ProfileFacade>(page).GetPage("alice")).IsFollowing);
    }

    /// <summary>An unpurchase that fails for a reason other than a refusal is reported on the public item page.</summary>
    [Fact]
    public async Task A_failed_unpurchase_is_reported()
    {
        await using var app = await AppHarness.Start();
        await using var page = await app.SignedIn("bob", "alice");
        var kettle = await Item(page, "Kettle");
        await As(page, "bob");
        await Get<ItemFacade>(page).Purchase(kettle);
        var alerts = new List<string>();
        using var browser = app.Browser(page);
        // Registering an IAlertService over the alerts list lets the test read what the page
        // reports.
        browser.Services.AddSingleton<IAlertService>(new Alerts(alerts));
        var view = browser.Render<ItemPage>(p => p.Add(x => x.UserName, "alice").Add(x => x.ItemId, kettle));
        view.WaitForElement("[data-testid=Unpurchase_Button]");
        // The API is stopped only after the page has loaded, so the click fails for a reason other
        // than a refusal.
        await app.StopApi();

        view.Find("[data-testid=Unpurchase_Button]").Click();

        view.WaitForAssertion(() => Assert.Contains("An error occurred while unpurchasing the item. It was not unpurchased.", alerts));
    }
}
