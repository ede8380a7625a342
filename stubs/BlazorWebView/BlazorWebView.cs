// Stand-in for MAUI's BlazorWebView control and its platform handler. MAUI has no Linux platform
// and no web view here, so the page is shown by a browser instead: Start serves the host page,
// the app's static web assets and _framework/blazor.webview.js on 127.0.0.1 (the port the
// BLAZORWEBVIEW_PORT environment variable names, 5000 if unset), and for each page that connects
// runs a WebViewManager over the app's services, passing blazor.webview.js's messages across a
// WebSocket.
using System.Net;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using Microsoft.Maui.Controls;

namespace Microsoft.AspNetCore.Components.WebView.Maui;

public class BlazorWebView : View
{
    public const string PortSetting = "BLAZORWEBVIEW_PORT";

    WebApplication? _server;

    /// <summary>The host page, relative to the app's folder; its folder is the content root.</summary>
    public string? HostPage { get; set; }

    public IList<RootComponent> RootComponents { get; } = new List<RootComponent>();

    /// <summary>Starts serving this view and returns the address a browser opens it at.</summary>
    public Uri Start(IServiceProvider services)
    {
        var port = int.Parse(Environment.GetEnvironmentVariable(PortSetting) ?? "5000");
        var appBaseUri = new Uri($"http://127.0.0.1:{port}/");
        var contentRoot = Path.GetDirectoryName(HostPage) ?? "";
        var hostPageRelativePath = Path.GetRelativePath(contentRoot, HostPage!);
        var contentRootPath = Path.Combine(AppContext.BaseDirectory, contentRoot);
        IFileProvider fileProvider = Directory.Exists(contentRootPath) ? new PhysicalFileProvider(contentRootPath) : new NullFileProvider();

        // This manager only answers requests for files; it never has a page.
        var files = new WebSocketWebViewManager(null, services, appBaseUri, fileProvider, hostPageRelativePath);

        var builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        builder.WebHost.ConfigureKestrel(kestrel => kestrel.Listen(IPAddress.Loopback, port));
        _server = builder.Build();
        _server.UseWebSockets();
        _server.Run(async context =>
        {
            if (context.WebSockets.IsWebSocketRequest && context.Request.Path == WebSocketWebViewManager.SocketPath)
            {
                using var socket = await context.WebSockets.AcceptWebSocketAsync();
                var page = new WebSocketWebViewManager(socket, services, appBaseUri, fileProvider, hostPageRelativePath);
                try
                {
                    foreach (var component in RootComponents)
                        await page.Dispatcher.InvokeAsync(() => page.AddRootComponentAsync(component.ComponentType!, component.Selector!, ParameterView.Empty));
                    // The manager ignores messages unless they come from a page at its own address.
                    await page.ReceiveMessagesAsync(new Uri(context.Request.Headers.Origin + "/"), context.RequestAborted);
                }
                finally
                {
                    try
                    {
                        await page.DisposeAsync();
                    }
                    catch (JSException)
                    {
                        // The page has gone: a component whose disposal calls JS fails, and there is
                        // no page left to show that on.
                    }
                }
                return;
            }

            // Paths without a file extension are the app's routes: they get the host page.
            var path = context.Request.Path.ToUriComponent();
            await files.WriteResponseAsync(new Uri(appBaseUri, path.TrimStart('/')), !Path.HasExtension(path), context.Response);
        });
        _server.Lifetime.ApplicationStopped.Register(() => files.DisposeAsync().AsTask().Wait());
        _server.Start();
        return appBaseUri;
    }

    /// <summary>Blocks until the program is asked to stop (Ctrl+C).</summary>
    public void WaitForShutdown() => _server!.WaitForShutdown();
}
