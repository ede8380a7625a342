/*
 * Tracks whether the app can reach the internet by combining MAUI's reported network access with
 * an optional HTTP health-check request. InitializeAsync must run once to store the URL and
 * timeout, hook platform changes and start a PeriodicTimer loop. The initial check, the platform
 * event and each timer tick all go through CheckConnectivityAsync into UpdateStatus, which alone
 * changes IsOnline. Dispose unhooks the event, stops the loop and waits for it.
 */
using Base.Shared.Services;
using Microsoft.Maui.Networking;

namespace Base.UI.Native.Services;
using NetworkAccess = Microsoft.Maui.Networking.NetworkAccess;
using ConnectivityChangedEventArgs = Base.Shared.Services.ConnectivityChangedEventArgs;

public class MauiConnectivityService : IConnectivityService, IDisposable
{
    private readonly IConnectivity _platformConnectivity;
    private readonly IHttpClientFactory _httpClientFactory;
    private string _healthCheckUrl;
    private int _timeoutSeconds;
    private PeriodicTimer _periodicTimer;
    private Task _periodicCheckTask;
    private CancellationTokenSource _periodicCts;
    private bool _disposed;
    private bool _initialized;

    public bool IsOnline
    {
        get;
        private set;
    } = true;

    public MauiConnectivityService(IHttpClientFactory httpClientFactory, IConnectivity platformConnectivity)
    {
        _httpClientFactory = httpClientFactory ?? throw new ArgumentNullException(nameof(httpClientFactory));
        _platformConnectivity = platformConnectivity ?? throw new ArgumentNullException(nameof(platformConnectivity));
        // Seeds the status from platform access alone, so no event fires for it and IsOnline has a
        // value before InitializeAsync runs.
        IsOnline = _platformConnectivity.NetworkAccess == NetworkAccess.Internet;
    }

    public event EventHandler<ConnectivityChangedEventArgs>? ConnectivityChanged;

    public async Task InitializeAsync(string healthCheckUrl, TimeSpan checkInterval, int timeoutSeconds = 5)
    {
        // A second call throws rather than attaching the platform handler again and starting a
        // second timer loop.
        if (_initialized)
        {
            throw new InvalidOperationException("ConnectivityService has already been initialized.");
        }

        _healthCheckUrl = healthCheckUrl ?? throw new ArgumentNullException(nameof(healthCheckUrl));
        _timeoutSeconds = timeoutSeconds;

        _platformConnectivity.ConnectivityChanged += OnPlatformConnectivityChanged;

        _periodicCts = new CancellationTokenSource();
        _periodicTimer = new PeriodicTimer(checkInterval);
        // The loop starts here, but its first tick comes only after one full checkInterval, so the
        // awaited check below supplies the first result.
        _periodicCheckTask = RunPeriodicCheckAsync(_periodicCts.Token);

        _initialized = true;

        await CheckConnectivityAsync(CancellationToken.None);
    }

    private async void OnPlatformConnectivityChanged(object? sender, Microsoft.Maui.Networking.ConnectivityChangedEventArgs e)
    {
        await CheckConnectivityAsync(CancellationToken.None);
    }

    private async Task<bool> CheckConnectivityAsync(CancellationToken cancellationToken)
    {
        if (_platformConnectivity.NetworkAccess != NetworkAccess.Internet)
        {
            return UpdateStatus(false);
        }

        // An empty or whitespace URL is accepted at initialization, since only null is rejected
        // there, and it lets platform access alone decide.
        if (string.IsNullOrWhiteSpace(_healthCheckUrl))
        {
            return UpdateStatus(true);
        }

        try
        {
            using var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            // The request is bounded by the caller's token and by the timeout. With the default of
            // 5, a server still silent after 5 seconds cancels the request, which is caught and
            // reported as offline.
            cts.CancelAfter(TimeSpan.FromSeconds(_timeoutSeconds));

            using var client = _httpClientFactory.CreateClient(Constants.NAMED_HTTP_CLIENT_INTERNAL_API);
            var response = await client.GetAsync(_healthCheckUrl, cts.Token);

            // A non-success status such as 503 throws here and so also counts as offline.
            response.EnsureSuccessStatusCode();
            return UpdateStatus(true);
        }
        catch (Exception ex)
        {
            Console.Write(ex.Message);
            return UpdateStatus(false);
        }
    }

    private async Task RunPeriodicCheckAsync(CancellationToken cancellationToken)
    {
        try
        {
            // The loop ends once the timer is disposed, because the wait then returns false.
            // Cancellation ends it through the swallowed exception. It never resumes on the
            // starting thread's context, so Dispose can wait for it from that (UI) thread.
            while (await _periodicTimer.WaitForNextTickAsync(cancellationToken).ConfigureAwait(false))
            {
                await CheckConnectivityAsync(cancellationToken).ConfigureAwait(false);
            }
        }
        catch (OperationCanceledException)
        {
        }
    }

    /// <summary>
    /// Returns the current status whether or not it changed. For example, true while already online
    /// sets nothing and raises no event.
    /// </summary>
    private bool UpdateStatus(bool newStatus)
    {
        if (IsOnline != newStatus)
        {
            IsOnline = newStatus;
            ConnectivityChanged?.Invoke(this, new ConnectivityChangedEventArgs(newStatus));
        }

        return IsOnline;
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
        if (_disposed)
        {
            return;
        }

        if (disposing)
        {
            _platformConnectivity.ConnectivityChanged -= OnPlatformConnectivityChanged;

            // Cancelling ends any pending wait, and disposing the timer makes WaitForNextTickAsync
            // return false, so the loop exits and the blocking wait below can complete.
            _periodicCts?.Cancel();
            _periodicTimer?.Dispose();

            if (_periodicCheckTask != null)
            {
                try
                {
                    _periodicCheckTask.GetAwaiter().GetResult();
                }
                catch (OperationCanceledException)
                {
                }
            }

            // The token source is disposed only after the loop has finished using its token.
            _periodicCts?.Dispose();
        }

        _disposed = true;
    }
}
