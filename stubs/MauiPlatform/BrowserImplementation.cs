// Stand-in for MAUI Essentials' platform Browser: there is no system browser to hand the address
// to, so it prints the address for the person at the console to open.
using Microsoft.Maui.ApplicationModel;

namespace MauiPlatform;

sealed class BrowserImplementation : IBrowser
{
    public Task<bool> OpenAsync(Uri uri, BrowserLaunchOptions options)
    {
        Console.WriteLine($"Open in a browser: {uri.AbsoluteUri}");
        return Task.FromResult(true);
    }
}
