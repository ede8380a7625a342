namespace Base.UI.Components.MivoTor.ConnectivityIndicator;

/// <summary>
/// A component that displays the current network connectivity status with visual feedback.
/// Shows a badge indicating whether the application is connected to the network or offline.
/// </summary>
/// <remarks>
/// <para>
/// <strong>Connectivity Monitoring:</strong> Subscribes to ConnectivityChanged events from
/// IConnectivityService to track network status changes in real-time.
/// </para>
/// <para>
/// <strong>Visual Feedback:</strong> Presents green badge with wifi icon when online,
/// red badge with warning icon when offline.
/// Briefly displays a "reconnected" state (3 seconds) when transitioning from offline to online.
/// </para>
/// <para>
/// <strong>Resource Management:</strong> Implements IAsyncDisposable for proper
/// event unsubscription and cleanup when component is disposed.
/// </para>
/// </remarks>
public partial class MgConnectivityIndicator : MgBaseComponent, IAsyncDisposable
{
    /// <summary>
    /// Gets or sets whether to briefly show the reconnected status.
    /// Used to provide visual feedback when reconnecting after being offline.
    /// </summary>
    private bool _showConnectedBriefly;

    /// <summary>
    /// Cancels the pending reconnected-state delay when the component is disposed.
    /// </summary>
    private readonly CancellationTokenSource _cts = new();

    /// <summary>
    /// Gets or sets the connectivity service that monitors network status.
    /// </summary>
    [Inject]
    private IConnectivityService ConnectivityService { get; set; }

    /// <summary>
    /// Initializes the connectivity indicator by subscribing to connectivity change events.
    /// Sets up event handler for real-time network status updates.
    /// </summary>
    protected override Task OnInitializedAsync()
    {
        ConnectivityService.ConnectivityChanged += OnConnectivityChanged;
        return Task.CompletedTask;
    }

    /// <summary>
    /// Asynchronously disposes the connectivity indicator and cleans up event subscriptions.
    /// Unsubscribes from connectivity change events to prevent memory leaks.
    /// </summary>
    /// <returns>A ValueTask representing the asynchronous disposal operation.</returns>
    public async ValueTask DisposeAsync()
    {
        // Unsubscribe first so no new handler run starts. Then cancel, so a pending delay ends
        // with OperationCanceledException instead of rendering afterwards. Cancellation must come
        // before Dispose.
        ConnectivityService.ConnectivityChanged -= OnConnectivityChanged;
        await _cts.CancelAsync();
        _cts.Dispose();
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Handles connectivity change events by updating the indicator display state.
    /// When connection is restored after being offline, briefly shows a "reconnected" state for visual feedback.
    /// </summary>
    /// <param name="sender">The event source.</param>
    /// <param name="e">The connectivity change event data containing new status.</param>
    private async void OnConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
    {
        // This method is async void, so no caller can observe an exception escaping it, and it
        // would be raised on the synchronization context instead. Every exception is therefore
        // caught here.
        try
        {
            if (e.IsOnline)
            {
                // Show the connected state briefly when coming back online
                _showConnectedBriefly = true;
                // Render now so the brief state stays visible for the whole delay. Any online
                // event starts it; the previous status is not checked.
                await InvokeAsync(StateHasChanged);
                
                // After 3 seconds, revert to the normal online display
                await Task.Delay(3000, _cts.Token);
                // Overlapping online events each run their own delay, and the earliest one clears
                // the flag. With events at 0 s and 2 s, the brief state ends at 3 s, not 5 s.
                _showConnectedBriefly = false;
            }
            else
            {
                // When offline, show the normal offline state
                _showConnectedBriefly = false;
            }
            
            await InvokeAsync(StateHasChanged);
        }
        catch (OperationCanceledException)
        {
            // Component was disposed during delay, safe to ignore
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Gets the CSS class for styling the indicator based on current online state and briefly connected state.
    /// </summary>
    /// <returns>A CSS class name: "connected-brief" (temporary reconnected state), "online", or "offline".</returns>
    private string GetStatusClass()
    {
        // Reads the live status, not the flag alone, so an offline report wins even while a delay
        // is still pending.
        if (ConnectivityService.IsOnline && _showConnectedBriefly)
        {
            return "connected-brief";
        }
        return ConnectivityService.IsOnline ? "online" : "offline";
    }
}
