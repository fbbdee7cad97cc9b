// Stand-in for the host application's services (ManagedServices.AppSDK) and its scene; not the host's own code.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace ManagedServices
{
    public static class AppSDK
    {
        /// <summary>
        /// The operands of the scene's current Boolean object, which the host fills.
        /// </summary>
        public static readonly List<string> BooleanOperands = new List<string>();

        /// <summary>
        /// The viewport that the host shows as active, with a highlighted border around it.
        /// </summary>
        public static Control ActiveViewport { get; private set; }

        private static readonly Dictionary<Control, Control> sViewports = new Dictionary<Control, Control>();

        /// <summary>
        /// Records a window that MaxForm.ShowInViewport placed over a viewport.
        /// </summary>
        internal static void AddExtendedViewport(Form form, Control viewport)
        {
            sViewports[form] = viewport;
            form.Disposed += (sender, args) => sViewports.Remove(form);
        }

        public static bool IsExtendedViewport(IntPtr hwnd)
        {
            Control window = Control.FromHandle(hwnd);
            return null != window && sViewports.ContainsKey(window);
        }

        public static void MakeExtendedViewportActive(IntPtr hwnd)
        {
            if (null != ActiveViewport)
            {
                ActiveViewport.Parent.BackColor = SystemColors.Control;
            }
            ActiveViewport = sViewports[Control.FromHandle(hwnd)];
            ActiveViewport.Parent.BackColor = SystemColors.Highlight;
        }
    }
}
