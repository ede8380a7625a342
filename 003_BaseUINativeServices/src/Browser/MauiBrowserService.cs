/*
 * Opens a URI in the platform's preferred browser through MAUI, and returns false instead of
 * throwing when the input is blank or the launch fails.
 */
using Base.UI.Services.Browser;
using Microsoft.Maui.ApplicationModel;

namespace Base.UI.Native.Services.Browser;

public class MauiBrowserService : IBrowserService
{
    public async Task<bool> OpenAsync(string uri)
    {
        if (string.IsNullOrWhiteSpace(uri))
        {
            return false;
        }

        try
        {
            return await Microsoft.Maui.ApplicationModel.Browser.Default.OpenAsync(uri, BrowserLaunchMode.SystemPreferred);
        }
        catch
        {
            return false;
        }
    }
}
