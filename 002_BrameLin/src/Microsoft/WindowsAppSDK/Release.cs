namespace Microsoft.WindowsAppSDK
{
    [System.CodeDom.Compiler.GeneratedCode("WindowsAppSDK", "1.8.1106")]
    class Release
    {
        internal const ushort Major = 1;
        internal const ushort Minor = 8;
        internal const ushort Patch = 1106;
        internal const uint MajorMinor = (uint)Major << 16 | (uint)Minor;

        internal const string Channel = "stable";

        internal const string VersionTag = "";
        internal const string VersionShortTag = "";
        internal const string FormattedVersionTag = "";
        internal const string FormattedVersionShortTag = "";
    }    
}
