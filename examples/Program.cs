// Plays the host application: a main window with a viewport, then each command-line argument one
// call of the manager, printing its result and the state after it.
using System;
using System.Drawing;
using System.Windows.Forms;
using BooleanExplorerView;
using ManagedServices;

unsafe static class Program
{
    [STAThread]
    static void Main(string[] args)
    {
        // MakeExtendedViewportActive colours the viewport's parent. The 4-pixel padding leaves
        // that parent visible as a border around the panel, so the highlight can be seen.
        var main = new Form { Text = "Host", ClientSize = new Size(640, 480), Padding = new Padding(4) };
        var viewport = new Panel { Dock = DockStyle.Fill, BackColor = Color.DimGray };
        main.Controls.Add(viewport);
        // Commands run once the form is shown, so the viewport is laid out and its Height and
        // Width are final when docking reads them.
        main.Shown += (sender, e) =>
        {
            BooleanExplorerManager manager = BooleanExplorerManager.GetManager();
            for (int i = 0; i < args.Length; i++)
            {
                Application.DoEvents();
                string command = args[i];
                // The next argument is always read as a path and is empty after the last argument.
                // Only save and load consume it, through i++. The tests show that an empty path
                // makes both return false.
                var path = new MaxSDK.Util.Path(i + 1 < args.Length ? args[i + 1] : "");
                object result;
                switch (command)
                {
                    case "open": result = manager.OpenBooleanExplorer(); break;
                    case "close": result = manager.CloseBooleanExplorer(); break;
                    case "viewport":
                        // The order is x, y, height, width, matching ShowInViewport (x, y, h, w),
                        // so height comes before width.
                        result = manager.OpenBooleanExplorerInViewport((HWND__*)viewport.Handle, 0, 0, viewport.Height, viewport.Width);
                        break;
                    case "save": result = manager.SaveBooleanExplorer(&path); i++; break;
                    case "load": result = manager.LoadBooleanExplorer(&path); i++; break;
                    case "operand": AppSDK.BooleanOperands.Add(args[++i]); result = "added"; break;
                    case "refresh": manager.RefreshUI(); result = "done"; break;
                    case "reset": manager.ResetBooleanExplorer(); result = "done"; break;
                    case "dispose": manager.Dispose(); result = "done"; break;
                    // Returning from the handler skips any later arguments.
                    case "quit": Application.Exit(); return;
                    default: result = "unknown command"; break;
                }
                Application.DoEvents();
                // With no dialog the HWND is null, the cast gives IntPtr.Zero, FromHandle yields
                // null, and bounds print empty.
                Form dialog = Control.FromHandle((IntPtr)manager.GetBooleanExplorerHWND()) as Form;
                Console.WriteLine($"{command}: {result}; open={manager.IsBooleanExplorerOpen()} visible={manager.IsBooleanExplorerVisible()}"
                    + $" viewport={manager.IsBooleanExplorerInViewport()} hwnd={(IntPtr)manager.GetBooleanExplorerHWND()}"
                    + $" bounds={dialog?.Bounds} active viewport={AppSDK.ActiveViewport == viewport}");
            }
        };
        Application.Run(main);
    }
}
