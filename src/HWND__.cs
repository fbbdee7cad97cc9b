namespace BooleanExplorerView
{
    /// <summary>
    /// Opaque native window-handle type with a fixed size of 4 bytes; it is only used through
    /// pointers.
    /// </summary>
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size = 4)]
    [System.Runtime.CompilerServices.NativeCppClass]
    internal unsafe struct HWND__
    { // Size=4
        private int value;
    }
}
