namespace Microsoft.WindowsAppSDK.Runtime
{
    [System.CodeDom.Compiler.GeneratedCode("WindowsAppSDK", "1.8.1106")]
    class Identity
    {
        internal const string Publisher = "CN=Microsoft Corporation, O=Microsoft Corporation, L=Redmond, S=Washington, C=US";
        internal const string PublisherId = "8wekyb3d8bbwe";
    }
}
