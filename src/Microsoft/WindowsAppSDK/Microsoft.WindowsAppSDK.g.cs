using System;

namespace Microsoft.WindowsAppSDK
{
    partial class Release
    {
        internal const ushort Major = 1;
        internal const ushort Minor = 6;
        internal const ushort Patch = 0;
        internal const uint MajorMinor = (Major << 16) | Minor;
        internal const string Channel = "stable";
        internal const string VersionTag = "";
        internal const string VersionShortTag = "";
        internal const string FormattedVersionTag = "";
        internal const string FormattedVersionShortTag = "";
    }
}

namespace Microsoft.WindowsAppSDK.Runtime
{
    partial class Identity
    {
        internal const string Publisher = "CN=Microsoft Corporation, O=Microsoft Corporation, L=Redmond, S=Washington, C=US";
        internal const string PublisherId = "8wekyb3d8bbwe";
    }

    partial class Version
    {
        internal const ushort Major = 6000;
        internal const ushort Minor = 242;
        internal const ushort Build = 101;
        internal const ushort Revision = 0;
        internal const ulong UInt64 = ((UInt64)Major << 48) | ((UInt64)Minor << 32) | ((UInt64)Build << 16) | (UInt64)Revision;
        internal const string DotQuadString = "6000.242.101.0";
    }
}

namespace Microsoft.WindowsAppSDK.Runtime.Packages
{
    partial class Framework
    {
        internal const string PackageFamilyName = "Microsoft.WindowsAppRuntime.1.6" + "_" + Microsoft.WindowsAppSDK.Runtime.Identity.PublisherId;
    }

    partial class Main
    {
        internal const string PackageFamilyName = "MicrosoftCorporationII.WinAppRuntime.Main.1.6" + "_" + Microsoft.WindowsAppSDK.Runtime.Identity.PublisherId;
    }

    partial class Singleton
    {
        internal const string PackageFamilyName = "MicrosoftCorporationII.WinAppRuntime.Singleton" + "_" + Microsoft.WindowsAppSDK.Runtime.Identity.PublisherId;
    }
}

namespace Microsoft.WindowsAppSDK.Runtime.Packages.DDLM
{
    partial class X86
    {
        internal const string PackageFamilyName = "Microsoft.WinAppRuntime.DDLM" + "." + Microsoft.WindowsAppSDK.Runtime.Version.DotQuadString + "-x8" + "_" + Microsoft.WindowsAppSDK.Runtime.Identity.PublisherId;
    }

    partial class X64
    {
        internal const string PackageFamilyName = "Microsoft.WinAppRuntime.DDLM" + "." + Microsoft.WindowsAppSDK.Runtime.Version.DotQuadString + "-x6" + "_" + Microsoft.WindowsAppSDK.Runtime.Identity.PublisherId;
    }

    partial class Arm64
    {
        internal const string PackageFamilyName = "Microsoft.WinAppRuntime.DDLM" + "." + Microsoft.WindowsAppSDK.Runtime.Version.DotQuadString + "-a6" + "_" + Microsoft.WindowsAppSDK.Runtime.Identity.PublisherId;
    }
}
