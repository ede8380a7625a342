using BrameLin.UI.Native;
using Bunit;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Localization;

namespace BrameLin.UI.Native.Tests;

public class StartTests
{
    /// <summary>
    /// The program's services built as its start builds them (platform stand-in, CreateMauiApp
    /// over a new data folder), with bUnit in the web view's place: a signed-out person who opens
    /// the app gets the sign-in page.
    /// </summary>
    [Fact]
    public async Task A_signed_out_person_opening_the_app_gets_the_sign_in_page()
    {
        var dataFolder = Directory.CreateTempSubdirectory().FullName;
        MauiPlatform.MauiPlatform.Init(dataFolder);
        var mauiApp = MauiProgram.CreateMauiApp();
        await using var page = mauiApp.Services.CreateAsyncScope();

        await using var context = new BunitContext();
        context.JSInterop.Mode = JSRuntimeMode.Loose;
        // bUnit's placeholders for these would hide the program's own services.
        foreach (var type in new[] { typeof(AuthenticationStateProvider), typeof(IAuthorizationService), typeof(IAuthorizationPolicyProvider), typeof(IStringLocalizer<>), typeof(HttpClient) })
            context.Services.RemoveAll(type);
        context.Services.AddFallbackServiceProvider(page.ServiceProvider);

        var main = context.Render<Main>();

        main.WaitForAssertion(() => Assert.NotNull(main.Find(".login-box form")));
    }
}
