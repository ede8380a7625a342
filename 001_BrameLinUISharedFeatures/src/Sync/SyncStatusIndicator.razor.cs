/*
 * Code-behind for a component that shows connectivity and sync state. It re-renders when
 * connectivity changes or a sync completes, and it formats the time since the last sync. Handlers
 * are attached in OnInitialized and detached in Dispose.
 */
using Base.Shared.Services;
using Microsoft.AspNetCore.Components;

namespace BrameLin.UI.Shared.Features.Sync;

public partial class SyncStatusIndicator : IDisposable
{
    [Inject]
    private IConnectivityService ConnectivityService { get; set; } = default!;

    [Inject]
    private SyncCoordinator SyncCoordinator { get; set; } = default!;

    protected override void OnInitialized()
    {
        ConnectivityService.ConnectivityChanged += OnConnectivityChanged;
        SyncCoordinator.SyncCompleted += OnSyncCompleted;
    }

    private async Task HandleManualSync()
    {
        await SyncCoordinator.SyncAllAsync();
    }

    private void OnConnectivityChanged(object? sender, ConnectivityChangedEventArgs e)
    {
        // InvokeAsync runs the re-render on the component's dispatcher, because the event may be
        // raised from another thread.
        InvokeAsync(StateHasChanged);
    }

    private void OnSyncCompleted(object? sender, SyncCompletedEventArgs e)
    {
        InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Treats LastSyncTime as UTC, and integer casts truncate. Example: 90 minutes ago is not under
    /// 60 minutes, and 1.5 hours gives "1h ago". A future time gives a negative span, shown as
    /// "just now".
    /// </summary>
    private string GetRelativeTime()
    {
        if (!SyncCoordinator.LastSyncTime.HasValue)
            return string.Empty;

        var timeSpan = DateTime.UtcNow - SyncCoordinator.LastSyncTime.Value;

        if (timeSpan.TotalMinutes < 1)
            return "just now";
        if (timeSpan.TotalMinutes < 60)
            return $"{(int)timeSpan.TotalMinutes}m ago";
        if (timeSpan.TotalHours < 24)
            return $"{(int)timeSpan.TotalHours}h ago";
        return $"{(int)timeSpan.TotalDays}d ago";
    }

    public void Dispose()
    {
        ConnectivityService.ConnectivityChanged -= OnConnectivityChanged;
        SyncCoordinator.SyncCompleted -= OnSyncCompleted;
    }
}
