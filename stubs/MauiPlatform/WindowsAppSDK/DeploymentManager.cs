// Stand-in for the Windows App SDK's DeploymentManager (Microsoft.WindowsAppRuntime), which the
// app's Windows App SDK start-up code calls. Off Windows there is no Windows App Runtime package to
// deploy, so initializing it always succeeds.
namespace Microsoft.Windows.ApplicationModel.WindowsAppRuntime;

public enum DeploymentStatus
{
    Ok,
}

public class DeploymentInitializeOptions
{
    public bool OnErrorShowUI { get; set; }
}

public class DeploymentResult(DeploymentStatus status, Exception? extendedError)
{
    public DeploymentStatus Status { get; } = status;

    public Exception? ExtendedError { get; } = extendedError;
}

public static class DeploymentManager
{
    public static DeploymentResult Initialize(DeploymentInitializeOptions deploymentInitializeOptions) =>
        new(DeploymentStatus.Ok, null);
}
