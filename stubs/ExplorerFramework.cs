// Stand-in for the host application's explorer framework (ExplorerFramework); not the host's own code.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using ManagedServices;

namespace ExplorerFramework
{
    /// <summary>
    /// A layout of an explorer dialog: its position and size.
    /// </summary>
    public interface ICustomizationState
    {
        Rectangle Bounds { get; set; }
    }

    /// <summary>
    /// Writes and reads a layout; false when it cannot.
    /// </summary>
    public interface IExplorerIO
    {
        bool WriteCustomizationState(ICustomizationState state);
        bool ReadCustomizationState(ICustomizationState state);
    }

    public class BeforeDragDropNodeEventArgs : EventArgs
    {
    }

    public class QueryContinueDragNodeEventArgs : EventArgs
    {
    }

    public class ExplorerTreeListHitInfo
    {
        public ExplorerTreeListHitInfo(Point position)
        {
            ExplorerTreeListPosition = position;
        }

        /// <summary>
        /// The point in the tree's own coordinates.
        /// </summary>
        public Point ExplorerTreeListPosition { get; }
    }

    public class ExplorerTraversal
    {
        /// <summary>
        /// The scene's current Boolean object: its operands.
        /// </summary>
        public IList<string> CurrentRootNode => AppSDK.BooleanOperands;
    }

    public class ExplorerDataFacade
    {
        private readonly ExplorerControl mControl;

        internal ExplorerDataFacade(ExplorerControl control)
        {
            mControl = control;
        }

        public ExplorerTraversal Traversal { get; } = new ExplorerTraversal();

        /// <summary>
        /// Refills the tree from the node that changed.
        /// </summary>
        public void HandleNodePropertyChanged(IList<string> node, EventArgs args)
        {
            mControl.Fill(node);
        }
    }

    /// <summary>
    /// A tree of the operands of the current Boolean object.
    /// </summary>
    public class ExplorerControl : UserControl
    {
        private readonly TreeView mTree = new TreeView { Dock = DockStyle.Fill };

        public ExplorerControl()
        {
            Controls.Add(mTree);
            DataFacade = new ExplorerDataFacade(this);
            mTree.ItemDrag += (sender, args) => BeforeDragNode?.Invoke(this, new BeforeDragDropNodeEventArgs());
            Fill(DataFacade.Traversal.CurrentRootNode);
        }

        public ExplorerDataFacade DataFacade { get; }

        /// <summary>
        /// Raised when the user starts to drag a node of the tree.
        /// </summary>
        public event EventHandler<BeforeDragDropNodeEventArgs> BeforeDragNode;

        public Size ExplorerTreeListSize => mTree.ClientSize;

        public ExplorerTreeListHitInfo CalcExplorerTreeListHitInfo(Point screenPoint)
        {
            return new ExplorerTreeListHitInfo(mTree.PointToClient(screenPoint));
        }

        /// <summary>
        /// Moves the tree's top node by the given number of rows.
        /// </summary>
        public void ScrollTreeList(int steps)
        {
            int top = mTree.TopNode.Index + steps;
            mTree.TopNode = mTree.Nodes[Math.Max(0, Math.Min(mTree.Nodes.Count - 1, top))];
        }

        internal void Fill(IList<string> operands)
        {
            mTree.BeginUpdate();
            mTree.Nodes.Clear();
            foreach (string operand in operands)
            {
                mTree.Nodes.Add(operand);
            }
            mTree.EndUpdate();
        }
    }
}
