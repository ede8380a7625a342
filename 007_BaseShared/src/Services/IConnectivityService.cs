namespace Base.Shared.Services;

/// <summary>
/// Tells whether the back end can be reached, and raises ConnectivityChanged when that flips.
/// </summary>
public interface IConnectivityService
{
    bool IsOnline { get; }
    event EventHandler<ConnectivityChangedEventArgs>? ConnectivityChanged;
    Task InitializeAsync(string healthCheckUrl, TimeSpan checkInterval, int timeoutSeconds = 5);
}
