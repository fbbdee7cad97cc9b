// Stand-in for the host application's dialogs (MaxCustomControls); not the host's own code.
using System;
using System.Drawing;
using System.Windows.Forms;
using ExplorerFramework;
using ManagedServices;

namespace MaxCustomControls
{
    public class MaxForm : Form
    {
        public void ShowModeless()
        {
            Show();
        }

        /// <summary>
        /// Shows the form borderless over the area (x, y, w, h) of the window hParent, owned by that
        /// window's form.
        /// </summary>
        public static unsafe void ShowInViewport(Form form, void* hParent, int x, int y, int h, int w)
        {
            Control viewport = Control.FromHandle((IntPtr)hParent);
            form.FormBorderStyle = FormBorderStyle.None;
            form.StartPosition = FormStartPosition.Manual;
            form.Bounds = viewport.RectangleToScreen(new Rectangle(x, y, w, h));
            form.Owner = viewport.FindForm();
            AppSDK.AddExtendedViewport(form, viewport);
            form.Show();
        }
    }
}

namespace MaxCustomControls.BooleanExplorerControls
{
    public class DefaultBooleanExplorerCustomizationState : ICustomizationState
    {
        public Rectangle Bounds { get; set; }
    }

    public class BooleanExplorerDialog : MaxForm
    {
        public BooleanExplorerDialog()
        {
            Text = "Boolean Explorer";
            var menu = new MenuStrip();
            menu.Items.Add(SaveCurrentLayoutAsDefaultItem);
            Controls.Add(ExplorerControl);
            Controls.Add(menu);
            MainMenuStrip = menu;
        }

        public ExplorerControl ExplorerControl { get; } = new ExplorerControl { Dock = DockStyle.Fill };

        /// <summary>
        /// The menu command "Save Current Layout as Default".
        /// </summary>
        public ToolStripMenuItem SaveCurrentLayoutAsDefaultItem { get; } = new ToolStripMenuItem("Save Current Layout as Default");

        public ICustomizationState SaveState()
        {
            return new DefaultBooleanExplorerCustomizationState { Bounds = Bounds };
        }

        public void LoadState(ICustomizationState state)
        {
            StartPosition = FormStartPosition.Manual;
            Bounds = state.Bounds;
        }
    }
}
