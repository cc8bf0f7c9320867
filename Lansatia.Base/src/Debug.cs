namespace Lansatia.Base
{
    public static class Debug
    {
        public static bool IsDebuggerAttached => System.Diagnostics.Debugger.IsAttached;
    }
}
