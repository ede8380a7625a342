namespace Microsoft.WindowsAppSDK.Runtime.Packages
{
    [System.CodeDom.Compiler.GeneratedCode("WindowsAppSDK", "1.8.1106")]
    class Framework
    {
        internal const string PackageFamilyName = "Microsoft.WindowsAppRuntime.1.8_8wekyb3d8bbwe";
    }
    [System.CodeDom.Compiler.GeneratedCode("WindowsAppSDK", "1.8.1106")]
    class Main
    {
        internal const string PackageFamilyName = "MicrosoftCorporationII.WinAppRuntime.Main.1.8_8wekyb3d8bbwe";
    }
    [System.CodeDom.Compiler.GeneratedCode("WindowsAppSDK", "1.8.1106")]
    class Singleton
    {
        internal const string PackageFamilyName = "MicrosoftCorporationII.WinAppRuntime.Singleton_8wekyb3d8bbwe";
    }
}
