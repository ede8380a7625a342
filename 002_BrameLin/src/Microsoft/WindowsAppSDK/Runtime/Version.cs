namespace Microsoft.WindowsAppSDK.Runtime
{
    [System.CodeDom.Compiler.GeneratedCode("WindowsAppSDK", "1.8.1106")]
    class Version
    {
        internal const ushort Major = 8000;
        internal const ushort Minor = 675;
        internal const ushort Build = 1142;
        internal const ushort Revision = 0;
        internal const  ulong UInt64 = 2251802712863014912;
        internal const string DotQuadString = "8000.675.1142.0";
    }    
}
