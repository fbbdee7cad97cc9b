namespace BooleanExplorerView
{
    /// <summary>
    /// Opaque native type with a fixed size of 8 bytes; it is only used through pointers.
    /// </summary>
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size = 8)]
    [System.Runtime.CompilerServices.NativeCppClass]
    internal unsafe struct DADMgr
    { // Size=8
        private long value;
    }
}
