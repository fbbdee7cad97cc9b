/*
 * Runs each test on one UI thread with a message loop, because the manager's windows must be used
 * from the thread that created them. OnUiThread marshals a test there after resetting the manager
 * and removing any default layout. Pump lets window-manager moves, activation and timer ticks
 * happen while the test holds that thread. The tests check reuse of the single dialog, closing,
 * docking into a viewport, layout files, refresh and auto-scroll while dragging.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using BooleanExplorerView;
using ManagedServices;
using MaxCustomControls.BooleanExplorerControls;
using Xunit;
using MaxPath = MaxSDK.Util.Path;

/// <summary>
/// Drives the manager as the host does, on one UI thread where its windows live. Needs an X
/// display with a window manager (openbox under Xvfb).
/// </summary>
public unsafe class BooleanExplorerManagerTests
{
    private static readonly string sFolder = Directory.CreateDirectory(System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
    /// <summary>
    /// Static initializers run in textual order. sFolder must come first because StartUiThread
    /// reads it.
    /// </summary>
    private static readonly Control sUiThread = StartUiThread();
    private static BooleanExplorerManager Manager => BooleanExplorerManager.GetManager();
    private static BooleanExplorerDialog Dialog => Control.FromHandle((IntPtr)Manager.GetBooleanExplorerHWND()) as BooleanExplorerDialog;
    private static TreeView Tree => (TreeView)Dialog.ExplorerControl.Controls[0];

    private static Control StartUiThread()
    {
        // On Linux, .NET takes ApplicationData from XDG_CONFIG_HOME. Setting it before the manager
        // is used puts DefaultConfigManager, and so the default layout, inside sFolder.
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", sFolder);
        var ready = new ManualResetEventSlim();
        var control = new Control();
        // CreateControl gives the control a handle owned by the new thread, so Invoke marshals
        // onto it. Waiting on ready keeps Invoke from running before that handle exists.
        var thread = new Thread(() => { control.CreateControl(); ready.Set(); Application.Run(); }) { IsBackground = true };
        thread.Start();
        ready.Wait();
        return control;
    }

    /// <summary>
    /// Runs a test on the UI thread, from a state with no dialog and no layout.
    /// </summary>
    private static void OnUiThread(Action test)
    {
        Exception error = null;
        // Invoke blocks until the test finishes. The exception is caught there and rethrown here
        // with its original stack trace, so xUnit reports it.
        sUiThread.Invoke((Action)(() =>
        {
            try
            {
                Manager.ResetBooleanExplorer();
                File.Delete(System.IO.Path.Combine(sFolder, "BooleanExplorer", "DefaultLayout.txt"));
                test();
            }
            catch (Exception e)
            {
                error = e;
            }
        }));
        if (null != error)
        {
            ExceptionDispatchInfo.Capture(error).Throw();
        }
    }

    /// <summary>
    /// The test holds the UI thread, so DoEvents must run here for queued messages and timer ticks
    /// to be handled at all.
    /// </summary>
    private static void Pump(int milliseconds)
    {
        var watch = Stopwatch.StartNew();
        while (watch.ElapsedMilliseconds < milliseconds)
        {
            Application.DoEvents();
            Thread.Sleep(10);
        }
    }

    private static void MoveDialog(Rectangle bounds)
    {
        Dialog.Bounds = bounds;
        // The 300 ms lets the window manager apply the new bounds before a test reads or saves
        // them.
        Pump(300);
    }

    [Fact]
    public void OpenShowsOneDialogReusedWhileLive() => OnUiThread(() =>
    {
        Assert.True(Manager.OpenBooleanExplorer());
        IntPtr hwnd = (IntPtr)Manager.GetBooleanExplorerHWND();
        Assert.True(Manager.IsBooleanExplorerOpen() && Manager.IsBooleanExplorerVisible());
        Assert.False(Manager.IsBooleanExplorerInViewport());
        Manager.OpenBooleanExplorer();
        Assert.Equal(hwnd, (IntPtr)Manager.GetBooleanExplorerHWND());

        Dialog.Hide();
        // A hidden dialog counts as not open but stays alive, so reopening shows the same window.
        Assert.False(Manager.IsBooleanExplorerOpen());
        Manager.OpenBooleanExplorer();
        Assert.True(Manager.IsBooleanExplorerVisible());
        Assert.Equal(hwnd, (IntPtr)Manager.GetBooleanExplorerHWND());
    });

    [Fact]
    public void ClosingByManagerOrUserLeavesNoDialogAndKeepsItsLayout() => OnUiThread(() =>
    {
        Manager.OpenBooleanExplorer();
        Form dialog = Dialog;
        Assert.True(Manager.CloseBooleanExplorer());
        Assert.True(dialog.IsDisposed);
        Assert.False(Manager.IsBooleanExplorerOpen());
        // A pointer cannot be boxed for Assert.Null, so it is compared with null directly.
        Assert.True(null == Manager.GetBooleanExplorerHWND());

        Manager.OpenBooleanExplorer();
        var moved = new Rectangle(150, 120, 320, 280);
        MoveDialog(moved);
        // Closing by the user must also clear the HWND and keep the moved bounds for the next
        // open.
        Dialog.Close();
        Assert.True(null == Manager.GetBooleanExplorerHWND());
        Manager.OpenBooleanExplorer();
        Assert.Equal(moved, Dialog.Bounds);
    });

    [Fact]
    public void DisposeClosesTheDialog() => OnUiThread(() =>
    {
        Manager.OpenBooleanExplorer();
        Form dialog = Dialog;
        Manager.Dispose();
        Assert.True(dialog.IsDisposed);
        Assert.True(null == Manager.GetBooleanExplorerHWND());
    });

    [Fact]
    public void DockedDialogReplacesFloatingOneAndActivatesItsViewport() => OnUiThread(() =>
    {
        var host = new Form { Padding = new Padding(4) };
        var viewport = new Panel { Dock = DockStyle.Fill };
        host.Controls.Add(viewport);
        host.Show();
        Manager.OpenBooleanExplorer();
        Form floating = Dialog;

        Assert.True(Manager.OpenBooleanExplorerInViewport((HWND__*)viewport.Handle, 0, 0, viewport.Height, viewport.Width));
        IntPtr hwnd = (IntPtr)Manager.GetBooleanExplorerHWND();
        Assert.True(floating.IsDisposed);
        Assert.True(Manager.IsBooleanExplorerInViewport());
        Assert.Equal(FormBorderStyle.None, Dialog.FormBorderStyle);
        // Docking again with another size returns the same window rather than a new one.
        Manager.OpenBooleanExplorerInViewport((HWND__*)viewport.Handle, 0, 0, 10, 10);
        Assert.Equal(hwnd, (IntPtr)Manager.GetBooleanExplorerHWND());

        // Activating the host first makes the dialog's activation a real change. That fires
        // Activated, which is expected to make the panel the active viewport.
        host.Activate();
        Dialog.Activate();
        Pump(500);
        Assert.Same(viewport, AppSDK.ActiveViewport);
        Manager.CloseBooleanExplorer();
        host.Close();
    });

    [Fact]
    public void LayoutFileSavesAndLoadsIntoLiveAndNextDialog() => OnUiThread(() =>
    {
        string file = System.IO.Path.Combine(sFolder, "layout.txt");
        MaxPath path = new MaxPath(file), empty = new MaxPath(""), missing = new MaxPath(file + ".missing");
        Assert.False(Manager.SaveBooleanExplorer(&empty));
        Assert.False(Manager.LoadBooleanExplorer(&empty));
        Assert.True(Manager.SaveBooleanExplorer(&path));
        // Saving with no dialog returns true, yet no file is written.
        Assert.False(File.Exists(file));

        Manager.OpenBooleanExplorer();
        var saved = new Rectangle(130, 110, 360, 250);
        MoveDialog(saved);
        Assert.True(Manager.SaveBooleanExplorer(&path));
        MoveDialog(new Rectangle(60, 50, 300, 300));
        Manager.CloseBooleanExplorer();
        // Loading while no dialog exists succeeds, and the layout is applied to the next dialog. A
        // missing file returns false.
        Assert.True(Manager.LoadBooleanExplorer(&path));
        Assert.False(Manager.LoadBooleanExplorer(&missing));
        Manager.OpenBooleanExplorer();
        Assert.Equal(saved, Dialog.Bounds);

        MoveDialog(new Rectangle(60, 50, 300, 300));
        Assert.True(Manager.LoadBooleanExplorer(&path));
        Assert.Equal(saved, Dialog.Bounds);
    });

    [Fact]
    public void SavedDefaultLayoutIsUsedAfterReset() => OnUiThread(() =>
    {
        Manager.OpenBooleanExplorer();
        var layout = new Rectangle(170, 140, 340, 240);
        MoveDialog(layout);
        // The menu command writes DefaultLayout.txt. After reset, BuildBooleanExplorer gets a null
        // state and reads it back.
        Dialog.SaveCurrentLayoutAsDefaultItem.PerformClick();
        MoveDialog(new Rectangle(60, 50, 300, 300));

        Manager.ResetBooleanExplorer();
        Assert.False(Manager.IsBooleanExplorerOpen());
        Manager.OpenBooleanExplorer();
        Assert.Equal(layout, Dialog.Bounds);
    });

    [Fact]
    public void RefreshShowsCurrentOperandsInVisibleDialogOnly() => OnUiThread(() =>
    {
        Manager.OpenBooleanExplorer();
        // The tree is kept so that the same instance can be checked after hiding. A hidden dialog
        // is not refilled, so Box001 stays last.
        TreeView tree = Tree;
        AppSDK.BooleanOperands.Add("Box001");
        Manager.RefreshUI();
        Assert.Equal("Box001", tree.Nodes[tree.Nodes.Count - 1].Text);

        Dialog.Hide();
        AppSDK.BooleanOperands.Add("Sphere001");
        Manager.RefreshUI();
        Assert.Equal("Box001", tree.Nodes[tree.Nodes.Count - 1].Text);
        // The operand list is static and shared, so it is emptied for later tests.
        AppSDK.BooleanOperands.Clear();
    });

    /// <summary>
    /// xdotool is waited on by pumping, not blocking, so the tree handles the mouse events as they
    /// arrive.
    /// </summary>
    private static void XDoTool(string arguments)
    {
        Process xdotool = Process.Start("xdotool", arguments);
        while (!xdotool.HasExited)
        {
            Pump(50);
        }
    }

    [Fact]
    public void DraggingNodeNearEdgeScrollsTreeUntilRelease() => OnUiThread(() =>
    {
        // Forty rows overflow the tree of a 300-pixel dialog, leaving room to scroll.
        for (int i = 0; i < 40; i++)
        {
            AppSDK.BooleanOperands.Add("Operand" + i);
        }
        Manager.OpenBooleanExplorer();
        MoveDialog(new Rectangle(100, 100, 300, 300));
        TreeView tree = Tree;
        Rectangle area = tree.RectangleToScreen(tree.ClientRectangle);
        int x = area.X + 30;

        // The press is 8 px below the tree's top, and moving 32 px down starts a drag. The pointer
        // then rests 10 px above the bottom edge, where the timer should move the top node down
        // during the pumped second.
        XDoTool($"mousemove {x} {area.Y + 8} mousedown 1 sleep 0.2 mousemove {x} {area.Y + 40} sleep 0.2 mousemove {x} {area.Bottom - 10}");
        Pump(1000);
        int top = tree.TopNode.Index;
        Assert.True(top > 0);
        XDoTool("mouseup 1");
        Pump(300);
        // After release the top index must stay unchanged over 500 ms, showing that scrolling
        // stopped.
        top = tree.TopNode.Index;
        Pump(500);
        Assert.Equal(top, tree.TopNode.Index);

        // This drag starts lower and ends 5 px below the top edge, so scrolling goes upward and
        // the top index falls.
        XDoTool($"mousemove {x} {area.Y + 100} mousedown 1 sleep 0.2 mousemove {x} {area.Y + 60} sleep 0.2 mousemove {x} {area.Y + 5}");
        Pump(500);
        XDoTool("mouseup 1");
        Assert.True(tree.TopNode.Index < top);
        AppSDK.BooleanOperands.Clear();
    });
}
