namespace Microsoft.WindowsAppSDK
{
    partial class Release;
}

namespace Microsoft.WindowsAppSDK.Runtime
{
    partial class Identity;

    partial class Version;
}

namespace Microsoft.WindowsAppSDK.Runtime.Packages
{
    partial class Framework;

    partial class Main;

    partial class Singleton;
}

namespace Microsoft.WindowsAppSDK.Runtime.Packages.DDLM
{
    partial class X86;

    partial class X64;

    partial class Arm64;
}
