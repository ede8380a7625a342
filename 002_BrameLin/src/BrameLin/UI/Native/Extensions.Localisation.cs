/*
 * Loads the culture name stored under the BlazorCulture key and sets it as the default culture and
 * UI culture for threads without their own. A missing or blank value falls back to "en", and a
 * name that CultureInfo doesn't accept throws.
 */
using Base.UI.Services.KeyValueStorageService;

namespace BrameLin.UI.Native;

using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Hosting;
using System.Globalization;

public static class CultureExtensions
{
    public static async Task SetDefaultUICulture(this MauiApp host)
    {
        ArgumentNullException.ThrowIfNull(host);
        
        var storageService = host.Services.GetRequiredService<IKeyValueStorageService>();
        var cultureString = await storageService.GetItem<string>("BlazorCulture");
        CultureInfo culture;
        if (!string.IsNullOrWhiteSpace(cultureString))
        {
            culture = new CultureInfo(cultureString);
        }
        else
        {
            culture = new CultureInfo("en");
        }
        
        CultureInfo.DefaultThreadCurrentCulture = culture;
        CultureInfo.DefaultThreadCurrentUICulture = culture;
    }
}
