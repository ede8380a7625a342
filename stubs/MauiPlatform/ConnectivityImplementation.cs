// Stand-in for MAUI Essentials' platform Connectivity: this machine is taken to be connected, so it
// reports Internet access over Ethernet and never raises a change.
using Microsoft.Maui.Networking;

namespace MauiPlatform;

sealed class ConnectivityImplementation : IConnectivity
{
    public IEnumerable<ConnectionProfile> ConnectionProfiles => [ConnectionProfile.Ethernet];

    public NetworkAccess NetworkAccess => NetworkAccess.Internet;

    public event EventHandler<ConnectivityChangedEventArgs>? ConnectivityChanged
    {
        add { }
        remove { }
    }
}
