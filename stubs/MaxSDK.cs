// Stand-in for the host application's SDK path type (MaxSDK.Util.Path); not the host's own code.
namespace MaxSDK.Util
{
    /// <summary>
    /// A native path: an unmanaged struct holding a zero-terminated UTF-16 string.
    /// </summary>
    public unsafe struct Path
    {
        private fixed char mChars[260];

        public Path(string path)
        {
            this = default;
            for (int i = 0; i < path.Length && i < 259; i++)
            {
                mChars[i] = path[i];
            }
        }

        public override string ToString()
        {
            fixed (char* chars = mChars)
            {
                return new string(chars);
            }
        }
    }
}
