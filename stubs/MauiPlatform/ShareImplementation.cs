// Stand-in for MAUI Essentials' platform Share: there is no share sheet, so it prints the path of
// the file that would be shared for the person at the console.
using Microsoft.Maui.ApplicationModel.DataTransfer;

namespace MauiPlatform;

sealed class ShareImplementation : IShare
{
    public Task RequestAsync(ShareFileRequest request)
    {
        Console.WriteLine($"{request.Title}: {request.File!.FullPath}");
        return Task.CompletedTask;
    }

    public Task RequestAsync(ShareTextRequest request) => throw new NotSupportedException();

    public Task RequestAsync(ShareMultipleFilesRequest request) => throw new NotSupportedException();
}
