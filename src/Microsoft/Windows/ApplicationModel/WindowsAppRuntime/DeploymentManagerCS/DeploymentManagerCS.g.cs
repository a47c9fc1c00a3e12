using Microsoft.WindowsAppSDK.Runtime;
using System;
using System.Runtime.CompilerServices;

namespace Microsoft.Windows.ApplicationModel.WindowsAppRuntime.DeploymentManagerCS
{
    partial class AutoInitialize
    {
        [ModuleInitializer]
        internal static void AccessWindowsAppSDK()
        {
            var result = DeploymentManager.Initialize(Options);
            if (result.Status != DeploymentStatus.Ok)
            {
                Environment.Exit(result.ExtendedError.HResult);
                Environment.FailFast("WindowsAppRuntime.DeploymentManager.Initialize error 0x{hr:X}");
            }
        }

        static internal DeploymentInitializeOptions Options => new DeploymentInitializeOptions { OnErrorShowUI = true };
    }
}
