// Stand-in for the MAUI platform host (the Windows, Android or iOS application class that MAUI
// would run), which MAUI has not for Linux. Before MauiProgram.CreateMauiApp() runs, it gives MAUI
// Essentials working implementations through Essentials' own internal SetCurrent/SetDefault, and
// gives MAUI a dispatcher for its UI thread.
using System.Reflection;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Storage;

namespace MauiPlatform;

public static class MauiPlatform
{
    /// <summary>Names the folder that FileSystem.AppDataDirectory points at.</summary>
    public const string AppDataSetting = "MAUI_APP_DATA";

    /// <summary>
    /// Sets the platform up. The app data folder is the given one, else the one the MAUI_APP_DATA
    /// environment variable names, else the user's local application data folder for the app.
    /// </summary>
    public static void Init(string? appDataDirectory = null)
    {
        appDataDirectory ??= Environment.GetEnvironmentVariable(AppDataSetting);
        if (string.IsNullOrWhiteSpace(appDataDirectory))
        {
            appDataDirectory = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create),
                Assembly.GetEntryAssembly()?.GetName().Name ?? "MauiApp");
        }

        var fileSystem = new FileSystemImplementation(Path.GetFullPath(appDataDirectory));
        Set(typeof(FileSystem), "SetCurrent", fileSystem);
        Set(typeof(Preferences), "SetDefault", new PreferencesImplementation(Path.Combine(fileSystem.AppDataDirectory, "preferences.json")));
        Set(typeof(Connectivity), "SetCurrent", connectivity = new ConnectivityImplementation());
        Set(typeof(Browser), "SetDefault", new BrowserImplementation());
        Set(typeof(Share), "SetDefault", new ShareImplementation());
        DispatcherProvider.SetCurrent(new DispatcherProviderImplementation());
    }

    static ConnectivityImplementation connectivity = new();

    /// <summary>Tells the app that the network has changed, as a platform does when a cable is plugged in.</summary>
    public static void NetworkChanged() => connectivity.Changed();

    static void Set(Type essentialsType, string method, object implementation) =>
        essentialsType.GetMethod(method, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)!
            .Invoke(null, [implementation]);
}
