namespace Microsoft.WindowsAppSDK.Runtime.Packages.DDLM
{
    [System.CodeDom.Compiler.GeneratedCode("WindowsAppSDK", "1.8.1106")]
    class X86
    {
        internal const string PackageFamilyName = "Microsoft.WinAppRuntime.DDLM.8000.675.1142.0-x8_8wekyb3d8bbwe";
    }    
    [System.CodeDom.Compiler.GeneratedCode("WindowsAppSDK", "1.8.1106")]
    class X64
    {
        internal const string PackageFamilyName = "Microsoft.WinAppRuntime.DDLM.8000.675.1142.0-x6_8wekyb3d8bbwe";
    }
    [System.CodeDom.Compiler.GeneratedCode("WindowsAppSDK", "1.8.1106")]
    class Arm64
    {
        internal const string PackageFamilyName = "Microsoft.WinAppRuntime.DDLM.8000.675.1142.0-a6_8wekyb3d8bbwe";
    }
}
