// Stand-in for MAUI Essentials' platform FileSystem: the app's data and cache folders live under
// the folder the platform stand-in was given.
using Microsoft.Maui.Storage;

namespace MauiPlatform;

sealed class FileSystemImplementation : IFileSystem
{
    public FileSystemImplementation(string appDataDirectory)
    {
        AppDataDirectory = Directory.CreateDirectory(appDataDirectory).FullName;
        CacheDirectory = Directory.CreateDirectory(Path.Combine(appDataDirectory, "cache")).FullName;
    }

    public string AppDataDirectory { get; }

    public string CacheDirectory { get; }

    public Task<Stream> OpenAppPackageFileAsync(string filename) => throw new NotSupportedException();

    public Task<bool> AppPackageFileExistsAsync(string filename) => throw new NotSupportedException();
}
