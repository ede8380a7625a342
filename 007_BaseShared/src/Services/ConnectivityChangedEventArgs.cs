/*
 * Event data carrying the new online state, fixed at construction.
 */
namespace Base.Shared.Services;

public class ConnectivityChangedEventArgs(bool isOnline) : EventArgs
{
    public bool IsOnline { get; } = isOnline;
}
