/*
 * Runs automatically when the module is first loaded, before its other code, and starts the
 * Windows App SDK deployment check.
 */
#pragma warning disable 1591

using Microsoft.Windows.ApplicationModel.WindowsAppRuntime.DeploymentManagerCS;
using System.Runtime.CompilerServices;

namespace Microsoft.Windows.ApplicationModel.WindowsAppRuntime.Common
{
    internal class AutoInitialize
    {
        [ModuleInitializer]
        internal static void InitializeWindowsAppSDK()
        {
            DeploymentManagerCS.AutoInitialize.AccessWindowsAppSDK();
        }
    }
}
