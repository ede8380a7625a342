// Stand-in for MAUI Essentials' platform Connectivity: this machine is taken to be connected, so it
// reports Internet access over Ethernet, and raises a change when told the network has changed.
using Microsoft.Maui.Networking;

namespace MauiPlatform;

sealed class ConnectivityImplementation : IConnectivity
{
    public IEnumerable<ConnectionProfile> ConnectionProfiles => [ConnectionProfile.Ethernet];

    public NetworkAccess NetworkAccess => NetworkAccess.Internet;

    public event EventHandler<ConnectivityChangedEventArgs>? ConnectivityChanged;

    public void Changed() => ConnectivityChanged?.Invoke(this, new ConnectivityChangedEventArgs(NetworkAccess, ConnectionProfiles));
}
