/*
 * Manages one Boolean explorer dialog for the process through a single instance made in the static
 * constructor, holding the dialog and its last captured customization state in fields. Opening
 * either reuses a live dialog or builds a new one from the stored state, floating modeless or
 * hosted in a viewport. The state is captured again after each build, on closing and before
 * saving. Save and Load move it through an IO wrapper built from a native path. A timer started
 * when a node drag begins scrolls the tree list near its edges. The DEBUG define keeps the
 * Debug.Assert checks compiled in.
 */
#define DEBUG
using System;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using ExplorerFramework;
using ManagedServices;
using MaxCustomControls.BooleanExplorerControls;
using MaxSDK.Util;
using ExplorerManagement;
using MaxCustomControls;

namespace BooleanExplorerView
{
    unsafe internal partial class BooleanExplorerManager : IDisposable
    {
        /// <summary>
        /// GetSystemMetrics index that returns nonzero when the left and right mouse buttons are
        /// swapped, which makes the right button the primary one.
        /// </summary>
        private const int SM_SWAPBUTTON = 23;
        /// <summary>
        /// Virtual-key codes for the left and right mouse buttons, read through GetAsyncKeyState by
        /// the auto-scroll timer.
        /// </summary>
        private const int VK_LBUTTON = 1;
        private const int VK_RBUTTON = 2;

        [DllImport("user32.dll")]
        private static extern int GetSystemMetrics(int index);

        [DllImport("user32.dll")]
        private static extern short GetAsyncKeyState(int key);

        /// <summary>
        /// Null or disposed means there is no live dialog; IsBooleanExplorerValid checks both.
        /// </summary>
        private BooleanExplorerDialog mBooleanExplorerDialog = null;
        /// <summary>
        /// Outlives the dialog so a rebuilt dialog gets the last layout; null until the first build
        /// or load, and ResetBooleanExplorer sets it back to null.
        /// </summary>
        private ICustomizationState mBooleanExplorerState = null;
        /// <summary>
        /// Enabled when a node drag starts and turned off by its own tick handler.
        /// </summary>
        private Timer mAutoScrollTimer = null;
        private Point mDragStartPoint = new Point();

        /// <summary>
        /// Returns the instance created by the static constructor.
        /// </summary>
        public static BooleanExplorerManager GetManager()
        {
            return sInstance;
        }

        /// <summary>
        /// With a live dialog this only shows it if hidden; otherwise it builds a new one from the
        /// stored state, which is null on the first open. Always returns true.
        /// </summary>
        public bool OpenBooleanExplorer()
        {
            if (IsBooleanExplorerValid())
            {
                if (!mBooleanExplorerDialog.Visible)
                {
                    mBooleanExplorerDialog.ShowModeless();
                }
            }
            else
            {
                // Drops any reference to a disposed dialog before the rebuild.
                mBooleanExplorerDialog = null;
                BooleanExplorerDialog dialog = BuildBooleanExplorer(mBooleanExplorerState);
                mBooleanExplorerDialog = dialog;
                // Captures state at once so a save made before the dialog ever closes still has
                // something to write.
                mBooleanExplorerState = dialog.SaveState();
                mBooleanExplorerDialog.ShowModeless();
            }
            
            return true;
        }

        /// <summary>
        /// The field is cleared even when no live dialog existed, so a disposed dialog is dropped
        /// as well. Always returns true.
        /// </summary>
        public bool CloseBooleanExplorer()
        {
            if (IsBooleanExplorerValid())
            {
                mBooleanExplorerDialog.Close();
            }
            mBooleanExplorerDialog = null;
            return true;
        }

        /// <summary>
        /// True when the dialog is floating and visible, or hosted in an extended viewport.
        /// </summary>
        public bool IsBooleanExplorerOpen()
        {
            return (IsBooleanExplorerVisible() || IsBooleanExplorerInViewport());
        }

        /// <summary>
        /// Does nothing when the dialog is already in a viewport; otherwise any floating dialog is
        /// closed and a new one is built and hosted in hParent. H and W are passed on in the order
        /// given.
        /// </summary>
        public bool OpenBooleanExplorerInViewport(HWND__* hParent, int X, int Y, int H, int W)
        {
            if (!IsBooleanExplorerInViewport())
            {
                CloseBooleanExplorer();

                BooleanExplorerDialog dialog = BuildBooleanExplorer(mBooleanExplorerState);
                mBooleanExplorerDialog = dialog;

                MaxCustomControls.MaxForm.ShowInViewport(dialog, hParent, X, Y, H, W);
                mBooleanExplorerState = mBooleanExplorerDialog.SaveState();
            }
            
            return true;
        }

        /// <summary>
        /// Gives the dialog's window handle as a native pointer, or null when there is no live
        /// dialog.
        /// </summary>
        public HWND__* GetBooleanExplorerHWND()
        {
            if (!IsBooleanExplorerValid())
            {
                return null;
            }

            return (HWND__*)mBooleanExplorerDialog.Handle.ToPointer();
        }

        public bool IsBooleanExplorerVisible()
        {
            bool valid = IsBooleanExplorerValid();

            if (!valid)
            {
                return false;
            }

            bool visible = mBooleanExplorerDialog.Visible;

            return visible;
        }

        public bool IsBooleanExplorerInViewport()
        {
            bool valid = IsBooleanExplorerValid();

            if (!valid)
            {
                return false;
            }

            bool inViewport = AppSDK.IsExtendedViewport(mBooleanExplorerDialog.Handle);

            return inViewport;
        }

        /// <summary>
        /// Returns false for an invalid path or when no IO wrapper can be made. When no state
        /// exists yet (never opened or loaded), nothing is written and the result is true.
        /// Otherwise the result is that of the write.
        /// </summary>
        public bool SaveBooleanExplorer(MaxSDK.Util.Path* aConfigFilePath)
        {
            if (MarshalHelper.MaxPathIsNotValid(aConfigFilePath))
            {
                return false;
            }

            if (IsBooleanExplorerValid())
            {
                mBooleanExplorerState = mBooleanExplorerDialog.SaveState();
            }

            if (null != mBooleanExplorerState)
            {
                IExplorerIO io = MarshalHelper.MaxPathToIOWrapper(MarshalHelper.DefaultConfigManager, aConfigFilePath);
                if (null == io)
                {
                    return false;
                }

                return io.WriteCustomizationState(mBooleanExplorerState);
            }
            
            return true;
        }

        /// <summary>
        /// Reads into a fresh default state. On a failed read the stored state is left alone and
        /// the result is false. On success the state is applied to a live dialog, or kept for the
        /// next build.
        /// </summary>
        public bool LoadBooleanExplorer(MaxSDK.Util.Path* aConfigFilePath)
        {
            if (MarshalHelper.MaxPathIsNotValid(aConfigFilePath))
            {
                return false;
            }

            IExplorerIO io = MarshalHelper.MaxPathToIOWrapper(MarshalHelper.DefaultConfigManager, aConfigFilePath);
            if (null == io)
            {
                return false;
            }

            var state = new DefaultBooleanExplorerCustomizationState();
            if (!io.ReadCustomizationState(state))
            {
                return false;
            }

            mBooleanExplorerState = state;

            if (IsBooleanExplorerValid())
            {
                mBooleanExplorerDialog.LoadState(state);
            }
            else
            {
                mBooleanExplorerDialog = null;
            }

            return true;
        }

        /// <summary>
        /// Always returns null.
        /// </summary>
        public DADMgr* GetBooleanExplorerDADMgr(HWND__* hwnd)
        {
            return null;
        }

        /// <summary>
        /// Does nothing unless the dialog is visible. Raising a property change on the current root
        /// node makes the data facade handle the tree from its root.
        /// </summary>
        public void RefreshUI()
        {
            if (IsBooleanExplorerVisible())
            {
                Debug.Assert(null != mBooleanExplorerDialog.ExplorerControl);
                var dataFacade = mBooleanExplorerDialog.ExplorerControl.DataFacade;
                Debug.Assert(null != dataFacade);
                var traversal = dataFacade.Traversal;
                Debug.Assert(null != traversal);
                dataFacade.HandleNodePropertyChanged(traversal.CurrentRootNode, EventArgs.Empty);
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Closes the dialog and forgets its layout, so the next open builds from a null state.
        /// </summary>
        internal void ResetBooleanExplorer()
        {
            CloseBooleanExplorer();
            mBooleanExplorerState = null;
        }

        /// <summary>
        /// Drops the closed dialog so later validity checks fail and the next open builds anew.
        /// </summary>
        private void HandleDialogClosed(System.Object sender, FormClosedEventArgs args)
        {
            mBooleanExplorerDialog = null;
            System.GC.Collect();
        }

        /// <summary>
        /// Captures the layout while the form still exists, so a later open restores it.
        /// </summary>
        private void HandleDialogClosing(System.Object sender, FormClosingEventArgs args)
        {
            if (IsBooleanExplorerValid())
            {
                mBooleanExplorerState = mBooleanExplorerDialog.SaveState();
            }
            
        }

        /// <summary>
        /// Only a dialog hosted in an extended viewport makes that viewport active; floating
        /// dialogs are ignored. The IsDisposed check comes before Handle is read.
        /// </summary>
        private void HandleDialogActivated(object sender, System.EventArgs args)
        {
            BooleanExplorerDialog dialog = sender as BooleanExplorerDialog;
            if (null != dialog)
            {
                if (!dialog.IsDisposed && AppSDK.IsExtendedViewport(dialog.Handle))
                {
                    AppSDK.MakeExtendedViewportActive(dialog.Handle);
                }
            }
        }

        /// <summary>
        /// Starts polling so the tree list can scroll while a node is dragged.
        /// </summary>
        private void HandleBeforeDragNode(System.Object sender, BeforeDragDropNodeEventArgs args)
        {
            mAutoScrollTimer.Enabled = true;
        }

        private void HandleQueryContinueDrag(System.Object sender, QueryContinueDragNodeEventArgs args)
        {
        }

        private void HandleDragCancelNode(System.Object sender, EventArgs args)
        {
        }

        private void DoDraggingNodes(QueryContinueDragNodeEventArgs args)
        {
        }

        private void DoDroppingNodes(QueryContinueDragNodeEventArgs args)
        {
        }

        /// <summary>
        /// Picks the primary button from the swap setting, so with swapped buttons the right button
        /// is polled. The timer stops itself once that button is up or the dialog is hidden;
        /// otherwise it scrolls.
        /// </summary>
        private void HandleAutoScrollTimerTick(object sender, EventArgs e)
        {
            if (0 == GetSystemMetrics(SM_SWAPBUTTON))
            {
                if (0 == GetAsyncKeyState(VK_LBUTTON))
                {
                    mAutoScrollTimer.Enabled = false;
                    return;
                }
            }
            else
            {
                if (0 == GetAsyncKeyState(VK_RBUTTON))
                {
                    mAutoScrollTimer.Enabled = false;
                    return;
                }
            }

            if (!IsBooleanExplorerVisible())
            {
                mAutoScrollTimer.Enabled = false;
                return;
            }

            AutoScrollExplorerControl(mBooleanExplorerDialog.ExplorerControl);
        }

        /// <summary>
        /// Static field initializers run before this body, so the null initializer of sInstance
        /// cannot overwrite the instance set here.
        /// </summary>
        static BooleanExplorerManager()
        {
            sInstance = new BooleanExplorerManager();
        }

        /// <summary>
        /// Maps the screen mouse position to tree-list coordinates and acts only inside its bounds,
        /// edges included. With height 300: Y=10 scrolls up, Y=285 scrolls down (285+20 &gt;= 300),
        /// Y=150 does nothing. Below a height of 40 the zones overlap and the top one wins.
        /// </summary>
        private void AutoScrollExplorerControl(ExplorerControl explorer)
        {
            Point point = Control.MousePosition;
            ExplorerTreeListHitInfo info = explorer.CalcExplorerTreeListHitInfo(point);
            Size rect = explorer.ExplorerTreeListSize;
            if (info.ExplorerTreeListPosition.X >= 0 && 
                info.ExplorerTreeListPosition.X <= rect.Width && 
                info.ExplorerTreeListPosition.Y >= 0 && 
                info.ExplorerTreeListPosition.Y <= rect.Height)
            {
                if (info.ExplorerTreeListPosition.Y <= 20)
                {
                    explorer.ScrollTreeList(-1);
                }
                else
                {
                    if(info.ExplorerTreeListPosition.Y + 20 >= rect.Height)
                    {
                        explorer.ScrollTreeList(1);
                    }
                }
            }
        }

        private bool IsBooleanExplorerValid()
        {
            // Reads the field once so both checks see the same dialog.
            BooleanExplorerDialog dialog = mBooleanExplorerDialog;
            return null != dialog && !dialog.IsDisposed;
        }

        /// <summary>
        /// Like SaveBooleanExplorer, but writes to the default IO wrapper and ignores the result of
        /// the write.
        /// </summary>
        private void SaveCurrentLayoutAsDefault(object sender, EventArgs args)
        {
            if (IsBooleanExplorerValid())
            {
                mBooleanExplorerState = mBooleanExplorerDialog.SaveState();
            }

            if (null != mBooleanExplorerState)
            {
                IExplorerIO io = MarshalHelper.DefaultIOWrapper(MarshalHelper.DefaultConfigManager);
                io.WriteCustomizationState(mBooleanExplorerState);
            }
        }

        /// <summary>
        /// Managed cleanup runs only when disposing is true.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                DisposeManagedResources();
            }
        }

        private static BooleanExplorerManager sInstance = null;
    }
}
