/*
 * These tests cover the profile, settings, account mail, culture choice, the developer tools and
 * offline behaviour, using harness pages and bUnit. Pages are rendered inside
 * CascadingAuthenticationState without bUnit's test authorization, so the auth state comes from
 * the program's own provider through the page scope. Facades are resolved from the same scope, so
 * their saves are what the rendered pages load.
 */
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using Base.Shared.Services;
using Base.UI.Localization;
using Base.UI.Services.KeyValueStorageService;
using BrameLin.Shared.Features.Settings.Contracts.Requests;
using BrameLin.UI.Native;
using BrameLin.UI.Shared.Features._Shared.Share;
using BrameLin.UI.Shared.Features.Auth._Shared;
using BrameLin.UI.Shared.Features.DevTools;
using BrameLin.UI.Shared.Features.Item.Mine;
using BrameLin.UI.Shared.Features.Profile;
using BrameLin.UI.Shared.Features.Settings;
using BrameLin.UI.Shared.Features.Sync;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Storage;
using Auth = BrameLin.Shared.Features.Auth.Contracts.Requests;
using ProfileRequest = BrameLin.Shared.Features.Profile.Contracts.Requests.UpdateProfileRequest;

namespace BrameLin.App.Tests;

public class ProfileSettingsTests
{
    /// <summary>
    /// Loads go over loopback HTTP, so each wait here allows 30 s.
    /// </summary>
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(30);

    /// <summary>A page as the router shows it, signed in through the program's own state provider.</summary>
    private static IRenderedComponent<CascadingAuthenticationState> Show<TPage>(BunitContext browser) where TPage : IComponent
        => browser.Render<CascadingAuthenticationState>(p => p.AddChildContent<TPage>());

    /// <summary>
    /// Every service comes from the page scope, so facades and rendered pages share the same scoped
    /// state.
    /// </summary>
    private static T Get<T>(AsyncServiceScope page) where T : notnull => page.ServiceProvider.GetRequiredService<T>();

    [Fact]
    public async Task The_profile_shows_counts_item_events_and_the_public_link_which_Share_sends()
    {
        await using var app = await AppHarness.Start();
        await using var page = await app.SignedIn("pat");
        await Get<MineFacade>(page).CreateItem(new CreateItemCommand { Name = "Tea <b>pot</b>", IsPrivate = false, AllowMultiplePurchases = false });
        await using var browser = app.Browser(page);
        // The share provider is registered in bUnit's container; because JS interop runs in Loose
        // mode, its JavaScript call is recorded rather than executed.
        browser.Services.AddScoped<IShareProvider, ShareProvider>();

        var profile = Show<ProfilePage>(browser);

        // The markup-like name appears encoded, which shows it is rendered as text and not as
        // HTML.
        profile.WaitForAssertion(() => Assert.Contains("<strong>Tea &lt;b&gt;pot&lt;/b&gt;</strong> Created", profile.Markup), Wait);
        Assert.Contains("/Public/pat", profile.Markup);
        profile.FindAll("button").Single(b => b.TextContent == "Share").Click();
        // The fourth argument of the share call must end with the user's public link.
        Assert.EndsWith("/Public/pat", (string)browser.JSInterop.Invocations["jsinterop.share.shareText"].Single().Arguments[3]!);
    }

    [Fact]
    public async Task A_saved_profile_survives_the_next_page_load_and_bad_user_names_and_minors_are_refused()
    {
        await using var app = await AppHarness.Start();
        await using var page = await app.SignedIn("uma");
        // The profile is saved with a new user name, and the public link then follows that new
        // name.
        await Get<UpdateProfileFacade>(page).UpdateProfile(new ProfileRequest
        {
            UserName = "uma2", FirstName = "Uma", LastName = "Lind", Birthday = new DateOnly(1990, 5, 4),
            AdditionalInformation = [new() { Item = "Shoe size", Details = "42" }], StockingFillers = [new() { Item = "Tea" }],
        });
        await using var browser = app.Browser(page);
        browser.Services.AddScoped<IShareProvider, ShareProvider>();

        var profile = Show<ProfilePage>(browser);

        profile.WaitForAssertion(() => Assert.Contains("Uma Lind", profile.Markup), Wait);
        Assert.Contains("/Public/uma2", profile.Markup);
        Assert.Contains("Shoe size", profile.Markup);
        var refused = new List<ValidationResult>();
        // A user name with a space and a birthday ten years back are set up to fail validation.
        var form = new UpdateProfileFormModel { UserName = "bad name!", FirstName = "A", LastName = "B", Birthday = DateOnly.FromDateTime(DateTime.Today.AddYears(-10)) };
        // Passing true validates every property, so both failures are reported and not only the
        // required-field checks.
        Assert.False(Validator.TryValidateObject(form, new ValidationContext(form), refused, true));
        // Both failures come back, in the order UserName, then Birthday.
        Assert.Equal(["UserName", "Birthday"], refused.SelectMany(r => r.MemberNames));
    }

    [Fact]
    public async Task Settings_keep_Hide_Item_Updates_apart_and_a_wrong_current_password_is_refused()
    {
        await using var app = await AppHarness.Start();
        await using var page = await app.SignedIn("val");
        var settings = Get<SettingsFacade>(page);
        var before = await settings.GetPage();

        // Only ItemUpdates is turned on, so a mix-up with HidePurchasedItems would show up after
        // the read-back.
        await settings.UpdateSettings(new UpdateSettingsRequest { AllowPublicLink = before.AllowPublicLink, ItemUpdates = true, HidePurchasedItems = false, ReceiveEmailNotifications = true });
        // The sync runs before the read, so GetPage reflects the state after the upload.
        await Get<SyncCoordinator>(page).SyncAllAsync();

        var after = await settings.GetPage();
        Assert.Equal((true, false), (after.ItemUpdates, after.HidePurchasedItems));
        // Any exception type is accepted; only its message is checked.
        var wrong = await Assert.ThrowsAnyAsync<Exception>(() => settings.ChangePassword(new ChangePasswordRequest { CurrentPassword = "Wrong123!", NewPassword = "Newer123!", NewPasswordConfirmation = "Newer123!" }));
        Assert.Equal("The password is incorrect.", wrong.Message);
    }

    [Fact]
    public async Task Account_data_is_mailed_and_a_new_email_address_is_confirmed_from_the_mail()
    {
        await using var app = await AppHarness.Start();
        await using var page = app.Page();
        await app.SignUpAndIn(page, "wes");
        var (settings, auth) = (Get<SettingsFacade>(page), Get<AuthFacade>(page));
        await settings.EmailAccountData();
        // The API writes its mails to mails.txt in its data folder.
        Assert.Contains("Subject: Your account data", File.ReadAllText(Path.Combine(app.ApiFolder, "mails.txt")));

        await settings.ChangeEmailAddress(new ChangeEmailAddressRequest { EmailAddress = "wes.new@example.com" });
        // The user signs out before opening the link, so confirmation works without a session.
        await auth.SignOutUser();
        var link = QueryHelpers.ParseQuery(app.MailedLink("wes.new@example.com", "ConfirmEmailAddress").Query);
        await auth.ConfirmEmailAddress(new Auth.ConfirmEmailAddressRequest { Id = Guid.Parse(link["Id"]!), Token = link["Token"]! });
        var signIn = new Auth.SignInRequest { UserNameOrEmailAddress = "wes.new@example.com", Password = "Secret123!" };
        // Signing in with the new address must succeed, which needs the confirmation to have taken
        // effect.
        await auth.SignIn(signIn);
    }

    [Fact]
    public async Task The_chosen_culture_is_stored_and_the_app_starts_in_it()
    {
        await using var app = await AppHarness.Start();
        await using var page = app.Page();
        await using var browser = app.Browser(page);
        try
        {
            browser.Render<CultureSelector>().Find("select").Change("de");

            Assert.Equal("de", await Get<IKeyValueStorageService>(page).GetItem<string>("BlazorCulture"));
            // The default is cleared so that only SetDefaultUICulture can set it back, from the
            // stored value.
            CultureInfo.DefaultThreadCurrentUICulture = null;
            await app.Maui.SetDefaultUICulture();
            Assert.Equal("de", CultureInfo.DefaultThreadCurrentUICulture?.Name);
        }
        finally
        {
            // Both defaults are process-wide, and the tests run one after another, so they are
            // reset even when an assertion fails.
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = null;
        }
    }

    [Fact]
    public async Task DevTools_exports_the_local_database()
    {
        await using var app = await AppHarness.Start();
        await using var page = app.Page();
        await app.SignUpAndIn(page, "dev");
        await using var browser = app.Browser(page);
        var devTools = Show<DevToolsPage>(browser);

        devTools.WaitForElement("#ExportLocalDbButton", Wait).Click();

        // The export writes its file into the platform's cache directory.
        devTools.WaitForAssertion(() => Assert.True(File.Exists(Path.Combine(FileSystem.CacheDirectory, "BrameLin.db"))), Wait);
    }

    [Fact]
    public async Task Offline_online_actions_are_disabled_edits_stay_local_and_go_up_by_themselves_on_reconnect()
    {
        await using var app = await AppHarness.Start();
        await using var page = app.Page();
        await app.SignUpAndIn(page, "oli");
        var sync = Get<SyncCoordinator>(page);
        // A sync runs first, while online, so that only the offline edit is pending later.
        await sync.SyncAllAsync();
        await app.StopApi();
        await app.NetworkChanged(online: false);
        Assert.False(Get<IConnectivityService>(page).IsOnline);
        await using var browser = app.Browser(page);
        // The indicator is rendered on its own and shows the coordinator's state.
        var indicator = browser.Render<SyncStatusIndicator>();
        var settingsPage = Show<SettingsPage>(browser);

        // Actions that need the server are disabled while offline, while Save stays enabled
        // because its edit is kept locally.
        settingsPage.WaitForAssertion(() => Assert.True(settingsPage.Find("input#CurrentPassword").HasAttribute("disabled")), Wait);
        Assert.True(settingsPage.Find("#ArchiveAccountButton").HasAttribute("disabled"));
        Assert.False(settingsPage.Find("#SaveButton").HasAttribute("disabled"));
        Assert.Contains("Offline", indicator.Markup);
        var profile = Get<UpdateProfileFacade>(page);
        // This save is only stored locally, because the app is offline.
        await profile.UpdateProfile(new ProfileRequest { UserName = "oli", FirstName = "Offline", LastName = "Tester" });

        var synced = new TaskCompletionSource();
        // The handler is attached before the API comes back, so a sync that finishes quickly is
        // not missed.
        sync.SyncCompleted += (_, _) => synced.TrySetResult();
        app.StartApi();
        await app.NetworkChanged();
        // The test waits up to 30 s for the sync that starts by itself on reconnect.
        await synced.Task.WaitAsync(Wait);

        // The offline first name must still be there after the sync.
        Assert.Equal("Offline", (await profile.GetPage()).FirstName);
        indicator.WaitForAssertion(() => Assert.Contains("Synced", indicator.Markup));
    }
}
