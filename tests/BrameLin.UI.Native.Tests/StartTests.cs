using System.Collections.Concurrent;
using Base.UI.Native.Services;
using BrameLin.UI.Native;
using Bunit;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Localization;
using Microsoft.Maui.Networking;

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

    /// <summary>A UI thread: one thread that runs what is posted to its context, in order.</summary>
    private sealed class UiThread : SynchronizationContext
    {
        private readonly BlockingCollection<(SendOrPostCallback Callback, object? State)> _queue = new();

        public UiThread() => new Thread(() =>
        {
            SetSynchronizationContext(this);
            foreach (var (callback, state) in _queue.GetConsumingEnumerable()) callback(state);
        }) { IsBackground = true }.Start();

        public override void Post(SendOrPostCallback d, object? state) => _queue.Add((d, state));

        public Task Run(Func<Task> work)
        {
            var done = new TaskCompletionSource();
            Post(async _ =>
            {
                try { await work(); done.SetResult(); }
                catch (Exception e) { done.SetException(e); }
            }, null);
            return done.Task;
        }
    }

    /// <summary>The connectivity service started on the UI thread can be disposed there.</summary>
    [Fact]
    public async Task Connectivity_started_and_disposed_on_the_ui_thread_stops()
    {
        MauiPlatform.MauiPlatform.Init(Directory.CreateTempSubdirectory().FullName);
        var mauiApp = MauiProgram.CreateMauiApp();
        var connectivity = new MauiConnectivityService(mauiApp.Services.GetRequiredService<IHttpClientFactory>(), Connectivity.Current);

        await new UiThread().Run(async () =>
        {
            await connectivity.InitializeAsync("", TimeSpan.FromMilliseconds(50));
            await Task.Delay(200);
            connectivity.Dispose();
        }).WaitAsync(TimeSpan.FromSeconds(10));
    }
}
