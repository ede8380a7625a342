/*
 * Initializes the Windows App SDK runtime through DeploymentManager with options that let it show
 * its own error UI. Any status other than Ok ends the process, with the extended error's HResult
 * as the exit code. Options builds a fresh object on each read.
 */
using Microsoft.Windows.ApplicationModel.WindowsAppRuntime;

namespace Microsoft.Windows.ApplicationModel.WindowsAppRuntime.DeploymentManagerCS
{
    internal class AutoInitialize
    {
        internal static void AccessWindowsAppSDK()
        {
            var result = DeploymentManager.Initialize(Options);
            if (result.Status != DeploymentStatus.Ok)
            {
                Environment.Exit(result.ExtendedError.HResult);
                Environment.FailFast("WindowsAppRuntime.DeploymentManager.Initialize error 0x{hr:X}");
            }
        }

        internal static DeploymentInitializeOptions Options
        {
            get
            {
                DeploymentInitializeOptions options = new();
                options.OnErrorShowUI = true;
                return options;
            }
        }
    }
}
