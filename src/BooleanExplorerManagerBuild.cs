/*
 * Builds the floating explorer dialog and ties its events to the manager. The private constructor
 * creates the auto-scroll timer and routes its ticks to the manager's tick handler.
 * BuildBooleanExplorer takes the layout it is given, or the saved default layout when none is
 * given, then applies it and subscribes the manager to the dialog's close, activation, drag and
 * menu events. DisposeManagedResources closes any dialog and then frees the timer.
 */
using System.Windows.Forms;
using ExplorerFramework;
using ExplorerManagement;
using MaxCustomControls.BooleanExplorerControls;

namespace BooleanExplorerView
{
    unsafe internal partial class BooleanExplorerManager
    {
        private BooleanExplorerManager()
        {
            mAutoScrollTimer = new Timer();
            mAutoScrollTimer.Tick += HandleAutoScrollTimerTick;
        }

        /// <summary>
        /// Builds the dialog with the given layout, else with the saved default layout if there is
        /// one, and joins the manager's handlers to it.
        /// </summary>
        private BooleanExplorerDialog BuildBooleanExplorer(ICustomizationState state)
        {
            BooleanExplorerDialog dialog = new BooleanExplorerDialog();
            // A null state means the default layout file is tried. ReadCustomizationState returns
            // false when that file is missing or is not four integers; state then stays null and
            // the dialog keeps the form's own position. For example, a file holding "170 140 340
            // 240" gives Bounds (170, 140, 340, 240).
            if (null == state)
            {
                var defaultState = new DefaultBooleanExplorerCustomizationState();
                if (MarshalHelper.DefaultIOWrapper(MarshalHelper.DefaultConfigManager).ReadCustomizationState(defaultState))
                {
                    state = defaultState;
                }
            }
            if (null != state)
            {
                dialog.LoadState(state);
            }

            // Through these closing and closed handlers, a close by the user reaches the manager.
            // The tests expect no HWND afterwards and the moved layout on the next open.
            dialog.FormClosing += HandleDialogClosing;
            dialog.FormClosed += HandleDialogClosed;
            dialog.Activated += HandleDialogActivated;
            dialog.ExplorerControl.BeforeDragNode += HandleBeforeDragNode;
            dialog.SaveCurrentLayoutAsDefaultItem.Click += SaveCurrentLayoutAsDefault;
            return dialog;
        }

        private void DisposeManagedResources()
        {
            // Any dialog is closed before the timer is disposed. The tests expect the dialog
            // disposed and a null HWND after Dispose.
            CloseBooleanExplorer();
            mAutoScrollTimer.Dispose();
        }
    }
}
