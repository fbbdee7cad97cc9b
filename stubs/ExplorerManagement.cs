// Stand-in for the host application's layout IO (ExplorerManagement.MarshalHelper); not the host's own code.
using System;
using System.Drawing;
using System.IO;
using ExplorerFramework;

namespace ExplorerManagement
{
    public static unsafe class MarshalHelper
    {
        /// <summary>
        /// The host's configuration manager: here the per-user settings folder of the explorer.
        /// </summary>
        public static string DefaultConfigManager =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "BooleanExplorer");

        public static bool MaxPathIsNotValid(MaxSDK.Util.Path* path)
        {
            return null == path || 0 == path->ToString().Length;
        }

        /// <summary>
        /// Returns null when the path cannot name a file.
        /// </summary>
        public static IExplorerIO MaxPathToIOWrapper(string configManager, MaxSDK.Util.Path* path)
        {
            try
            {
                return new LayoutFile(Path.GetFullPath(path->ToString()));
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// The default layout file in the settings folder.
        /// </summary>
        public static IExplorerIO DefaultIOWrapper(string configManager)
        {
            return new LayoutFile(Path.Combine(configManager, "DefaultLayout.txt"));
        }

        /// <summary>
        /// A layout as one line of text: X Y Width Height.
        /// </summary>
        private class LayoutFile : IExplorerIO
        {
            private readonly string mFile;

            public LayoutFile(string file)
            {
                mFile = file;
            }

            public bool WriteCustomizationState(ICustomizationState state)
            {
                try
                {
                    Rectangle bounds = state.Bounds;
                    Directory.CreateDirectory(Path.GetDirectoryName(mFile));
                    File.WriteAllText(mFile, $"{bounds.X} {bounds.Y} {bounds.Width} {bounds.Height}");
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }

            public bool ReadCustomizationState(ICustomizationState state)
            {
                try
                {
                    int[] v = Array.ConvertAll(File.ReadAllText(mFile).Split(' '), int.Parse);
                    state.Bounds = new Rectangle(v[0], v[1], v[2], v[3]);
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }
    }
}
