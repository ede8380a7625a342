using Microsoft.AspNetCore.Components.WebView.Maui;

namespace BrameLin.UI.Native;

/// <summary>
/// The start on Linux, where MAUI has no platform: the MAUI platform stand-in (stubs/MauiPlatform)
/// plays the platform, and the BlazorWebView stand-in (stubs/BlazorWebView) shows the page in a
/// browser instead of a web view.
/// </summary>
public static class Program
{
    public static void Main()
    {
        MauiPlatform.MauiPlatform.Init();
        var mauiApp = MauiProgram.CreateMauiApp();
        var application = mauiApp.Services.GetRequiredService<IApplication>();
        var window = (Window)application.CreateWindow(new ActivationState(new MauiContext(mauiApp.Services)));
        var blazorWebView = window.Page!.FindByName<BlazorWebView>("blazorWebView");

        var address = blazorWebView.Start(mauiApp.Services);
        Console.WriteLine($"BrameLin is running. Open {address} in a browser; Ctrl+C stops it.");
        blazorWebView.WaitForShutdown();
    }
}
