// Stand-in for the platform part of MAUI's BlazorWebView handler: a WebViewManager (from the real
// Microsoft.AspNetCore.Components.WebView) whose web view is a browser page connected over a
// WebSocket. A script put into the host page points blazor.webview.js's window.external at that
// socket and, as the platforms do, starts Blazor once the page has loaded (so host pages load
// blazor.webview.js with autostart="false").
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;
using System.Threading.Channels;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.FileProviders;

namespace Microsoft.AspNetCore.Components.WebView.Maui;

sealed class WebSocketWebViewManager : WebViewManager
{
    public const string SocketPath = "/_blazorwebview";

    const string ExternalScript = """
        <script>
            (function () {
                var socket = new WebSocket('ws://' + location.host + '/_blazorwebview');
                var unsent = [], receivers = [];
                socket.onopen = function () { unsent.forEach(function (m) { socket.send(m); }); unsent = null; };
                socket.onmessage = function (e) { receivers.forEach(function (r) { r(e.data); }); };
                window.external = {
                    sendMessage: function (m) { if (unsent) unsent.push(m); else socket.send(m); },
                    receiveMessage: function (r) { receivers.push(r); }
                };
                window.addEventListener('DOMContentLoaded', function () { Blazor.start(); });
            })();
        </script>
        """;

    const string BeginInvokeJS = "__bwv:[\"BeginInvokeJS\",";
    const string EndInvokeJS = "__bwv:[\"EndInvokeJS\",";

    readonly WebSocket? _socket;
    readonly Channel<string> _outgoing = Channel.CreateUnbounded<string>(new UnboundedChannelOptions { SingleReader = true });
    // The JS calls the page has not answered yet, and whether the page has gone.
    readonly HashSet<long> _unansweredCalls = [];
    bool _pageGone;
    Uri? _pageOrigin;

    public WebSocketWebViewManager(WebSocket? socket, IServiceProvider services, Uri appBaseUri, IFileProvider fileProvider, string hostPageRelativePath)
        : base(services, Dispatcher.CreateDefault(), appBaseUri, fileProvider, new JSComponentConfigurationStore(), hostPageRelativePath)
    {
        _socket = socket;
    }

    /// <summary>Passes the page's messages in until it goes, and the manager's out meanwhile.</summary>
    public async Task ReceiveMessagesAsync(Uri pageOrigin, CancellationToken cancellationToken)
    {
        _pageOrigin = pageOrigin;
        var sending = SendMessagesAsync(cancellationToken);
        var buffer = new byte[16 * 1024];
        var message = new MemoryStream();
        try
        {
            while (true)
            {
                var result = await _socket!.ReceiveAsync(buffer, cancellationToken);
                if (result.MessageType == WebSocketMessageType.Close)
                    break;
                message.Write(buffer, 0, result.Count);
                if (!result.EndOfMessage)
                    continue;
                var text = Encoding.UTF8.GetString(message.GetBuffer(), 0, (int)message.Length);
                message.SetLength(0);
                if (text.StartsWith(EndInvokeJS))
                {
                    lock (_unansweredCalls)
                        _unansweredCalls.Remove(CallId(text));
                }
                MessageReceived(pageOrigin, text);
            }
        }
        catch (Exception e) when (e is WebSocketException or OperationCanceledException)
        {
            // The page went away without closing the socket.
        }
        _outgoing.Writer.TryComplete();
        await sending;
        lock (_unansweredCalls)
        {
            _pageGone = true;
            FailUnansweredCalls();
        }
    }

    async Task SendMessagesAsync(CancellationToken cancellationToken)
    {
        try
        {
            await foreach (var message in _outgoing.Reader.ReadAllAsync(cancellationToken))
                await _socket!.SendAsync(Encoding.UTF8.GetBytes(message), WebSocketMessageType.Text, true, cancellationToken);
        }
        catch (Exception e) when (e is WebSocketException or OperationCanceledException)
        {
        }
    }

    protected override void SendMessage(string message)
    {
        lock (_unansweredCalls)
        {
            if (message.StartsWith(BeginInvokeJS) && CallId(message) is var id and not 0)
                _unansweredCalls.Add(id);
            if (_pageGone)
                FailUnansweredCalls();
            else
                _outgoing.Writer.TryWrite(message);
        }
    }

    /// <summary>
    /// Once the page has gone, its JS calls fail, as they do when a Blazor Server circuit has
    /// disconnected. Otherwise components that call JS while they are disposed wait forever.
    /// </summary>
    void FailUnansweredCalls()
    {
        // Taken out first: failing a call can make another JS call, which adds to the set.
        var ids = _unansweredCalls.ToArray();
        _unansweredCalls.Clear();
        foreach (var id in ids)
        {
            var result = JsonSerializer.Serialize<object[]>([id, false, "The page has gone."]);
            MessageReceived(_pageOrigin!, "__bwv:" + JsonSerializer.Serialize<object[]>(["EndInvokeJS", id, false, result]));
        }
    }

    static long CallId(string message)
    {
        using var json = JsonDocument.Parse(message.AsMemory(6));
        return json.RootElement[1].GetInt64();
    }

    protected override void NavigateCore(Uri absoluteUri) => throw new NotSupportedException();

    /// <summary>Answers a request for a file, or for the host page, which gets the socket script.</summary>
    public async Task WriteResponseAsync(Uri uri, bool allowFallbackOnHostPage, HttpResponse response)
    {
        if (!TryGetResponseContent(uri.AbsoluteUri, allowFallbackOnHostPage, out var statusCode, out _, out var content, out var headers))
        {
            response.StatusCode = StatusCodes.Status404NotFound;
            return;
        }

        response.StatusCode = statusCode;
        if (content is null)
            return;
        foreach (var header in headers)
            response.Headers[header.Key] = header.Value;
        await using (content)
        {
            if (!response.ContentType!.StartsWith("text/html"))
            {
                await content.CopyToAsync(response.Body);
                return;
            }
            var page = await new StreamReader(content).ReadToEndAsync();
            var head = page.IndexOf("</head>", StringComparison.OrdinalIgnoreCase);
            await response.WriteAsync(page.Insert(head < 0 ? 0 : head, ExternalScript));
        }
    }
}
