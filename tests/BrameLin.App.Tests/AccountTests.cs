/*
 * Runs the account pages end to end. AppHarness starts the app together with its API, Page() opens
 * a service scope that serves one page, and Browser renders components in bUnit over that scope
 * with a fake alert service that records titles. Each test starts its own app and creates its own
 * users, usually through SignUpAndIn, and waits on markup or the navigation URI because pages
 * finish their API calls asynchronously. Mailed links are read back with MailedLink, and some
 * steps call the API or its database directly to put an account in a given state.
 */
using System.Net.Http.Json;
using BrameLin.Shared.Features.Auth.Contracts.Requests;
using BrameLin.UI.Native;
using BrameLin.UI.Shared.Features.Auth._Shared;
using BrameLin.UI.Shared.Features.Auth.ChangePassword;
using BrameLin.UI.Shared.Features.Auth.ConfirmEmailAddress;
using BrameLin.UI.Shared.Features.Auth.ResetPassword;
using BrameLin.UI.Shared.Features.Auth.SignIn;
using BrameLin.UI.Shared.Features.Auth.SignUp;
using BrameLin.UI.Shared.Features.Settings;
using BrameLin.UI.Shared.Features.Sync;
using BrameLin.UI.Shared.Persistence;
using Base.UI.Services.AlertService;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace BrameLin.App.Tests;

/// <summary>The account pages as a new user meets them: sign up, confirm, sign in, reset, sign out, error screens.</summary>
public class AccountTests
{
    /// <summary>bUnit over the page's services; alerts and prompts are noted by title and answered Yes.</summary>
    private static BunitContext Browser(AppHarness app, AsyncServiceScope page, List<string> alerts)
    {
        var browser = app.Browser(page);
        // Registered after the harness's services, so pages resolve this recorder in place of the
        // real alert service.
        browser.Services.AddSingleton<IAlertService>(new Alerts(alerts));
        return browser;
    }

    private static IRenderedComponent<T> Open<T>(BunitContext browser, string url) where T : IComponent
    {
        // Navigating first means the page renders with the URL's route and query, such as
        // ReturnUrl or Token.
        browser.Services.GetRequiredService<NavigationManager>().NavigateTo(url);
        return browser.Render<T>();
    }

    [Fact]
    public async Task Sign_up_shows_the_form_checks_and_the_api_refusal_of_a_taken_user_name()
    {
        await using var app = await AppHarness.Start();
        await using var page = app.Page();
        var alerts = new List<string>();
        // Signing the user up first makes the same user name taken for the form below.
        await app.SignUpAndIn(page, "anna");
        using var browser = Browser(app, page, alerts);
        var form = Open<SignUpPage>(browser, "/SignUp");
        void Fill(string password, string birthday, bool terms)
        {
            // Fills every field by its input id; only the confirm password and the birthday change
            // between calls.
            foreach (var (id, value) in new[] { ("UserName", "anna"), ("EmailAddress", "a2@example.com"), ("ConfirmEmailAddress", "a2@example.com"), ("Password", "Secret123!"), ("ConfirmPassword", password), ("FirstName", "A"), ("LastName", "B"), ("Birthday", birthday) })
                form.Find($"input#{id}").Change(value);
            form.Find("input#AgreeToTermsOfUseAndPrivacyPolicy").Change(terms);
            form.Find("form").Submit();
        }

        // A mismatched password, an age of ten and unticked terms each produce their own message,
        // all from one submit.
        Fill("Other123!", DateTime.Today.AddYears(-10).ToString("yyyy-MM-dd"), false);
        form.WaitForAssertion(() => Assert.Contains("The passwords do not match.", form.Markup));
        Assert.Contains("You must be at least 18 years old", form.Markup);
        Assert.Contains("You need to agree to all the Terms of Use", form.Markup);

        Fill("Secret123!", "1990-01-01", true);
        // These values pass the form's checks, so the refusal shown comes from the API.
        form.WaitForAssertion(() => Assert.Contains("The user name is already taken.", form.Markup));
    }

    [Fact]
    public async Task The_mailed_link_confirms_the_address_and_a_bad_link_says_so()
    {
        await using var app = await AppHarness.Start();
        await using var page = app.Page();
        var alerts = new List<string>();
        var auth = page.ServiceProvider.GetRequiredService<AuthFacade>();
        await auth.SignUp(new SignUpRequest { UserName = "bo", EmailAddress = "bo@example.com", ConfirmEmailAddress = "bo@example.com", Password = "Secret123!", ConfirmPassword = "Secret123!", FirstName = "Bo", LastName = "T", AgreeToTermsOfUseAndPrivacyPolicy = true });
        var link = app.MailedLink("bo@example.com", "ConfirmEmailAddress");
        using var browser = Browser(app, page, alerts);

        // Putting an x in front of the token value turns the mailed link into one that fails to
        // confirm.
        var bad = Open<ConfirmEmailAddressPage>(browser, link.PathAndQuery.Replace("Token=", "Token=x"));
        bad.WaitForAssertion(() => Assert.Contains("We were unable to confirm your email address.", bad.Markup));
        var good = Open<ConfirmEmailAddressPage>(browser, link.PathAndQuery);
        good.WaitForAssertion(() => Assert.Contains("We have successfully confirmed your email address.", good.Markup));

        // The test fails if this sign-in throws after the address has been confirmed.
        await auth.SignIn(new SignInRequest { UserNameOrEmailAddress = "bo", Password = "Secret123!" });
    }

    /// <summary>Fills and submits the form in one dispatch, so a re-render cannot come between.</summary>
    private static Task SignIn(IRenderedComponent<SignInPage> form, string user, string password) => form.InvokeAsync(() =>
    {
        form.Find("input#UserNameOrEmailAddress").Change(user);
        form.Find("input#Password").Change(password);
        form.Find("form").Submit();
    });

    [Fact]
    public async Task Sign_in_by_email_syncs_and_opens_the_return_url_and_shows_the_apis_refusals()
    {
        await using var app = await AppHarness.Start();
        await using var page = app.Page();
        var alerts = new List<string>();
        await app.SignUpAndIn(page, "cleo");
        // Signing out leaves the account on the API, so the form below signs in to an existing
        // user.
        await page.ServiceProvider.GetRequiredService<AuthFacade>().SignOutUser();
        using var browser = Browser(app, page, alerts);
        var form = Open<SignInPage>(browser, "/SignIn?ReturnUrl=Items/Mine");

        await SignIn(form, "nobody", "Secret123!");
        form.WaitForAssertion(() => Assert.Contains("This user does not exist.", form.Markup));
        await SignIn(form, "cleo@example.com", "Wrong123!");
        form.WaitForAssertion(() => Assert.Contains("The password is incorrect.", form.Markup));

        // Signing in with the email address instead of the user name must also work.
        await SignIn(form, "cleo@example.com", "Secret123!");
        var nav = browser.Services.GetRequiredService<NavigationManager>();
        // Sign-in then syncs before it navigates, so the wait allows up to twenty seconds.
        form.WaitForAssertion(() => Assert.EndsWith("/Items/Mine", nav.Uri), TimeSpan.FromSeconds(20));
        await using var db = await page.ServiceProvider.GetRequiredService<IDbContextFactory<AppDbContext>>().CreateDbContextAsync();
        // SingleAsync throws unless the local database holds exactly one user, the one synced
        // after sign-in.
        Assert.Equal("cleo", (await db.Users.SingleAsync()).UserName);
    }

    /// <summary>Unconfirmed, terms not accepted and archived each offer their button, and each then signs in.</summary>
    [Fact]
    public async Task Sign_in_offers_resend_accept_terms_and_unarchive()
    {
        await using var app = await AppHarness.Start();
        await using var page = app.Page();
        var alerts = new List<string>();
        await app.SignUpAndIn(page, "dan");
        await page.ServiceProvider.GetRequiredService<SettingsFacade>().ArchiveAccount();
        await page.ServiceProvider.GetRequiredService<AuthFacade>().SignOutUser();
        using var browser = Browser(app, page, alerts);
        var nav = browser.Services.GetRequiredService<NavigationManager>();
        var form = Open<SignInPage>(browser, "/SignIn");
        form.Find("input#UserNameOrEmailAddress").Change("dan");
        form.Find("input#Password").Change("Secret123!");
        form.Find("form").Submit();
        form.WaitForElement("[data-testid=Unarchive]").Click();
        form.WaitForAssertion(() => Assert.EndsWith("/Profile", nav.Uri), TimeSpan.FromSeconds(20));

        // Sets the terms flag in the API's SQLite database directly. The update has no filter, so
        // it applies to every user there.
        using (var db = new BrameLinApi.Db(new DbContextOptionsBuilder<BrameLinApi.Db>().UseSqlite($"Data Source={app.ApiFolder}/bramelin-api.db").Options))
            await db.Users.ExecuteUpdateAsync(u => u.SetProperty(x => x.AgreeToTermsOfUseAndPrivacyPolicy, false));
        form = Open<SignInPage>(browser, "/SignIn");
        form.Find("input#UserNameOrEmailAddress").Change("dan");
        form.Find("input#Password").Change("Secret123!");
        form.Find("form").Submit();
        form.WaitForElement("[data-testid=AcceptTermsOfUseAndPrivacyPolicy]").Click();
        form.WaitForAssertion(() => Assert.EndsWith("/Profile", nav.Uri), TimeSpan.FromSeconds(20));

        // This account is left unconfirmed, which makes sign-in offer to resend the confirmation
        // mail.
        await page.ServiceProvider.GetRequiredService<AuthFacade>().SignUp(new SignUpRequest { UserName = "eve", EmailAddress = "eve@example.com", ConfirmEmailAddress = "eve@example.com", Password = "Secret123!", ConfirmPassword = "Secret123!", FirstName = "Eve", LastName = "T", AgreeToTermsOfUseAndPrivacyPolicy = true });
        form = Open<SignInPage>(browser, "/SignIn");
        form.Find("input#UserNameOrEmailAddress").Change("eve");
        form.Find("input#Password").Change("Secret123!");
        form.Find("form").Submit();
        form.WaitForElement("[data-testid=RequestConfirmEmailAddressToken]").Click();
        // The alerts list is still empty before this point, so the resend's alert is the only one
        // recorded.
        form.WaitForAssertion(() => Assert.Equal(["Almost finished"], alerts));
    }

    [Fact]
    public async Task A_reset_link_sets_a_new_password_that_signs_in()
    {
        await using var app = await AppHarness.Start();
        await using var page = app.Page();
        var alerts = new List<string>();
        await app.SignUpAndIn(page, "finn");
        using var browser = Browser(app, page, alerts);

        var reset = Open<ResetPasswordPage>(browser, "/ResetPassword");
        reset.Find("input#UserNameOrEmailAddress").Change("finn@example.com");
        reset.Find("#ResetPasswordFormSubmit").Click();
        // Requesting the reset raises the first alert; the mail it sends carries the
        // ChangePassword link.
        reset.WaitForAssertion(() => Assert.Equal(["Almost finished"], alerts));
        var change = Open<ChangePasswordPage>(browser, app.MailedLink("finn@example.com", "ChangePassword").PathAndQuery);
        change.Find("input#Password").Change("Newer123!");
        change.Find("input#ConfirmPassword").Change("Newer123!");
        change.Find("#ChangePasswordFormSubmit").Click();
        // Changing the password adds a second alert.
        change.WaitForAssertion(() => Assert.Equal(["Almost finished", "Success"], alerts));

        // The test fails if signing in with the new password throws.
        await page.ServiceProvider.GetRequiredService<AuthFacade>().SignIn(new SignInRequest { UserNameOrEmailAddress = "finn", Password = "Newer123!" });
    }

    /// <summary>Sign Out in the menu, answered Yes, signs out; the page then sends the visitor to sign in with its ReturnUrl.</summary>
    [Fact]
    public async Task Signing_out_from_the_menu_sends_the_page_to_sign_in_with_its_return_url()
    {
        await using var app = await AppHarness.Start();
        await using var page = app.Page();
        var alerts = new List<string>();
        await app.SignUpAndIn(page, "gus");
        // Syncing first means Main opens with the user's data already local.
        await page.ServiceProvider.GetRequiredService<SyncCoordinator>().SyncAllAsync();
        using var browser = Browser(app, page, alerts);
        var nav = browser.Services.GetRequiredService<NavigationManager>();
        var main = Open<Main>(browser, "/Profile");

        // The sign-out prompt is answered Yes by the fake alert service, so sign-out goes ahead.
        main.WaitForElement("[data-testid=SignOutNavItem] a").Click();

        // The ReturnUrl is the page that was open, without its leading slash.
        main.WaitForAssertion(() => Assert.EndsWith("/SignIn?ReturnUrl=Profile", nav.Uri));
        Assert.Equal(["Are you sure you want to sign out?"], alerts);
        Assert.False(await page.ServiceProvider.GetRequiredService<AuthFacade>().IsUserSignedIn());
    }

    /// <summary>Another sign-in replaced the refresh token while the access token ran out: Main's Session Invalid screen.</summary>
    [Fact]
    public async Task A_replaced_session_shows_the_session_invalid_screen()
    {
        await using var app = await AppHarness.Start();
        await using var page = app.Page();
        var alerts = new List<string>();
        await app.SignUpAndIn(page, "hal");
        await page.ServiceProvider.GetRequiredService<SyncCoordinator>().SyncAllAsync();
        using var http = new HttpClient();
        (await http.PostAsJsonAsync($"http://127.0.0.1:{app.ApiPort}/Auth/SignIn", new SignInRequest { UserNameOrEmailAddress = "hal", Password = "Secret123!" })).EnsureSuccessStatusCode();
        // Replaces the stored access token, so the next request has to refresh with the refresh
        // token the server has already replaced.
        await page.ServiceProvider.GetRequiredService<Base.UI.Services.KeyValueStorageService.IKeyValueStorageService>().SetItem("AccessToken", "e30.eyJleHAiOjF9.e30");
        using var browser = Browser(app, page, alerts);

        // Any item id serves, because the session check fails before the item would be loaded.
        var main = Open<Main>(browser, $"/ItemDetails/{Guid.NewGuid()}");

        main.WaitForAssertion(() => Assert.Contains("Session Invalid", main.Markup), TimeSpan.FromSeconds(20));
    }
}
