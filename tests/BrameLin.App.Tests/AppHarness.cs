using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.RegularExpressions;
using Base.UI.Services.AlertService;
using BrameLin.UI.Native;
using BrameLin.UI.Shared.Features.Auth._Shared;
using BrameLin.UI.Shared.Features.Sync;
using BrameLin.Shared.Features.Auth.Contracts.Requests;
using BrameLin.Shared.Features.Auth.Contracts.Responses;
using Bunit;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Localization;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BrameLin.App.Tests;

/// <summary>
/// The program as its start builds it (platform stand-in, CreateMauiApp over a new data folder),
/// and the API stand-in running in-process at the loopback address the program's settings name.
/// </summary>
public sealed class AppHarness : IAsyncDisposable
{
    public string ApiFolder { get; } = Directory.CreateTempSubdirectory("bramelin-api-").FullName;
    public string DataFolder { get; } = Directory.CreateTempSubdirectory("bramelin-app-").FullName;
    public MauiApp Maui { get; private set; } = null!;
    public int ApiPort { get; private set; }
    private WebApplicationFactory<BrameLinApi.Db>? _api;

    public static async Task<AppHarness> Start()
    {
        // The API stand-in listens where the program's embedded settings say the back end is.
        using var settings = typeof(MauiProgram).Assembly.GetManifestResourceStream("BrameLin.UI.Native.wwwroot.appsettings.json")!;
        var backEnd = System.Text.Json.JsonDocument.Parse(settings).RootElement.GetProperty("AppSettings").GetProperty("BackEndAppUrl").GetString()!;
        var harness = new AppHarness { ApiPort = new Uri(backEnd).Port };
        harness.StartApi();
        MauiPlatform.MauiPlatform.Init(harness.DataFolder);
        harness.Maui = MauiProgram.CreateMauiApp();
        await harness.NetworkChanged();
        return harness;
    }

    /// <summary>Starts the API stand-in (again, on the same port and data folder).</summary>
    public void StartApi()
    {
        _api = new WebApplicationFactory<BrameLinApi.Db>().WithWebHostBuilder(b => b.UseSetting("DataFolder", ApiFolder).UseSetting("Urls", $"http://127.0.0.1:{ApiPort}"));
        _api.UseKestrel(ApiPort);
        _api.StartServer();
    }

    public async Task StopApi()
    {
        await _api!.DisposeAsync();
        _api = null;
    }

    /// <summary>
    /// The platform reports a network change, so the app checks the API's health again; waits
    /// until the app sees the API as reachable or not, as expected.
    /// </summary>
    public async Task NetworkChanged(bool online = true)
    {
        var connectivity = Maui.Services.GetRequiredService<Base.Shared.Services.IConnectivityService>();
        MauiPlatform.MauiPlatform.NetworkChanged();
        for (var i = 0; i < 100 && connectivity.IsOnline != online; i++) await Task.Delay(100);
        Assert.Equal(online, connectivity.IsOnline);
    }

    /// <summary>A page's scope, as one BlazorWebView has.</summary>
    public AsyncServiceScope Page() => Maui.Services.CreateAsyncScope();

    /// <summary>bUnit in the web view's place, over the program's own services of one page.</summary>
    public BunitContext Browser(AsyncServiceScope page)
    {
        // The program's own services answer over loopback HTTP, slower than bUnit's one-second default.
        BunitContext.DefaultWaitTimeout = TimeSpan.FromSeconds(30);
        var context = new BunitContext();
        context.JSInterop.Mode = JSRuntimeMode.Loose;
        foreach (var type in new[] { typeof(AuthenticationStateProvider), typeof(IAuthorizationService), typeof(IAuthorizationPolicyProvider), typeof(IStringLocalizer<>), typeof(HttpClient) })
            context.Services.RemoveAll(type);
        context.Services.AddFallbackServiceProvider(page.ServiceProvider);
        return context;
    }

    /// <summary>The last link to the app's page that the API mailed to the address.</summary>
    public Uri MailedLink(string email, string page)
    {
        var mail = File.ReadAllText(Path.Combine(ApiFolder, "mails.txt")).Split("--- Mail").Last(m => m.Contains($"To: {email}"));
        return new Uri(Regex.Match(mail, $@"http://\S+/{page}\?\S+").Value);
    }

    /// <summary>Signs a new user up through AuthFacade, confirms the mailed link and signs in.</summary>
    public async Task SignUpAndIn(AsyncServiceScope page, string userName, string password = "Secret123!")
    {
        var auth = page.ServiceProvider.GetRequiredService<AuthFacade>();
        var email = $"{userName}@example.com";
        await auth.SignUp(new SignUpRequest
        {
            UserName = userName, EmailAddress = email, ConfirmEmailAddress = email, Password = password, ConfirmPassword = password,
            FirstName = userName, LastName = "Tester", AgreeToTermsOfUseAndPrivacyPolicy = true,
        });
        var query = Microsoft.AspNetCore.WebUtilities.QueryHelpers.ParseQuery(MailedLink(email, "ConfirmEmailAddress").Query);
        await auth.ConfirmEmailAddress(new ConfirmEmailAddressRequest { Id = Guid.Parse(query["Id"]!), Token = query["Token"]! });
        await auth.SignIn(new SignInRequest { UserNameOrEmailAddress = userName, Password = password });
    }

    /// <summary>
    /// A page where new users have signed up and in, the last one staying signed in, and synced
    /// as the sign-in page does.
    /// </summary>
    public async Task<AsyncServiceScope> SignedIn(params string[] users)
    {
        var page = Page();
        foreach (var user in users) await SignUpAndIn(page, user);
        Assert.True((await page.ServiceProvider.GetRequiredService<SyncCoordinator>().SyncAllAsync()).Success);
        return page;
    }

    /// <summary>Another person, straight against the API: signed up, confirmed, signed in.</summary>
    public async Task<HttpClient> OtherUser(string name)
    {
        var http = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{ApiPort}/") };
        var email = $"{name}@example.com";
        (await http.PostAsJsonAsync("Auth/SignUp", new { userName = name, emailAddress = email, confirmEmailAddress = email, password = "Secret123!", confirmPassword = "Secret123!", firstName = name, lastName = "Other", agreeToTermsOfUseAndPrivacyPolicy = true })).EnsureSuccessStatusCode();
        var query = Microsoft.AspNetCore.WebUtilities.QueryHelpers.ParseQuery(MailedLink(email, "ConfirmEmailAddress").Query);
        (await http.PostAsJsonAsync("Auth/ConfirmEmailAddress", new { id = query["Id"].ToString(), token = query["Token"].ToString() })).EnsureSuccessStatusCode();
        var signIn = await (await http.PostAsJsonAsync("Auth/SignIn", new { userNameOrEmailAddress = name, password = "Secret123!" })).Content.ReadFromJsonAsync<SignInResponse>();
        http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", signIn!.AccessToken);
        return http;
    }

    public async ValueTask DisposeAsync()
    {
        if (_api != null) await _api.DisposeAsync();
        await Maui.DisposeAsync();
    }
}

/// <summary>Alerts and prompts noted by title; every prompt is answered Yes.</summary>
public sealed class Alerts(List<string> titles) : IAlertService
{
    public ValueTask ShowAlert(string title, string message, AlertType alertType = AlertType.Info) { titles.Add(title); return ValueTask.CompletedTask; }
    public ValueTask<bool> ShowPrompt(string title, string message, string acceptText = "Yes", string cancelText = "No", AlertType alertType = AlertType.Info) { titles.Add(title); return ValueTask.FromResult(true); }
    public ValueTask<string> ShowActionSheet(string title, string cancelText, string destroyText, params string[] options) => ValueTask.FromResult(cancelText);
}
