using System;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;

namespace ModbusEditor
{
    public partial class Form1 : Form
    {
        #region Save/load tree and datagrid logic

        private void treeViewOnLineEdit_DragDrop(System.Object sender, System.Windows.Forms.DragEventArgs e)
        {
            // Mono drops on the tree itself with no data when a drag ends without a move.
            if (e.Data == null) return;
            // Check that there is a TreeNode being dragged
            if (e.Data.GetDataPresent(typeof(System.Windows.Forms.TreeNode)))
            {
                // Get the TreeNode being dragged

                TreeNode MyNode = (TreeNode)e.Data.GetData(typeof(System.Windows.Forms.TreeNode));
                // Only nodes of this same tree at level 1 or deeper are acted on; root nodes are
                // ignored.
                if (MyNode.TreeView.Name == "treeViewOnLineEdit" && MyNode.Level >=1)
                {
                    // The target node should be selected from the dropped state
                    System.Drawing.Point targetPoint =
                        treeViewOnLineEdit.PointToClient(new System.Drawing.Point(e.X, e.Y));
                    // Retrieve the node at the drop location
                    
                    TreeNode targetNode=treeViewOnLineEdit.GetNodeAt(targetPoint.X, targetPoint.Y);

                    // Select the node at the drop location
                    treeViewOnLineEdit.SelectedNode = targetNode;
                    if (treeViewOnLineEdit.SelectedNode != null)
                    {
                    }
                }
            }
            else  if (e.Data.GetDataPresent(typeof(System.Windows.Forms.TabControl)))
            {
                TabControl draggedTab=(TabControl)e.Data.GetData(typeof(System.Windows.Forms.TabControl));
                // The selected page is cast to ParameterTabControlClass, so this throws if the tab
                // control holds another kind of page.
                ParameterTabControlClass activeTab = (ParameterTabControlClass)draggedTab.SelectedTab;
                System.Drawing.Point targetPoint = treeViewOnLineEdit.PointToClient(new System.Drawing.Point(e.X, e.Y));
                    // Retrieve the node at the drop location
                TreeNode targetNode = treeViewOnLineEdit.GetNodeAt(targetPoint.X, targetPoint.Y);

                    // Select the node at the drop location
                 treeViewOnLineEdit.SelectedNode = targetNode;

                 if (treeViewOnLineEdit.SelectedNode != null)
                 {
                     // Every node that can be hit here is expected to carry a DeviceClass in its
                     // Tag; the cast throws otherwise.
                     DeviceClass activeTabDevice = (DeviceClass)treeViewOnLineEdit.SelectedNode.Tag;
                 }
            }
        }

        private void dataGridOnlineEdit_DragOver(System.Object sender, System.Windows.Forms.DragEventArgs e)
        {
            
           // Data in the TreeView
            TreeNode node;
            TabControl tab;
            TabPage selectedPage;

            if (e.Data.GetDataPresent(typeof(System.Windows.Forms.TreeNode)))
            {
                 node = (TreeNode)e.Data.GetData(typeof(System.Windows.Forms.TreeNode));
                 // Mirrors the check in the tree's DragDrop, so the grid accepts only non-root
                 // nodes from this tree.
                 if (node.TreeView.Name == "treeViewOnLineEdit" && node.Level >= 1)
                    {
                        // Dropping is both treeview and node level >=1 
                        e.Effect = DragDropEffects.Copy;
                    }
                 else
                    {
                        e.Effect = DragDropEffects.None;
                    }
            }
            // tab control drag over 
            else if (e.Data.GetDataPresent(typeof(System.Windows.Forms.TabControl)))
            {
                tab = (TabControl)e.Data.GetData(typeof(System.Windows.Forms.TabControl));
                selectedPage = tab.SelectedTab;

                // The grid takes no tab control: its DragDrop reads Copy as a tree node.
                e.Effect = DragDropEffects.None;
            }
            else if (e.Data.GetDataPresent(typeof(System.Windows.Forms.DataGridViewRow)))
            {
                DataGridViewRow source =  (DataGridViewRow)e.Data.GetData(typeof(System.Windows.Forms.DataGridViewRow));
                // Move is what sends DragDrop into the row reorder branch.
                e.Effect = DragDropEffects.Move;
            }
            else
            {
                e.Effect = DragDropEffects.None;
            }
        }

        /// <summary>
        /// Reads the effect left by DragOver: Copy comes from a tree node level 1 or deeper, Move
        /// from a grid row, so the branch follows what DragOver decided.
        /// </summary>
        private void dataGridOnlineEdit_DragDrop(System.Object sender, System.Windows.Forms.DragEventArgs e)
        {
            if (e.Effect == DragDropEffects.Copy)
                {
                    TreeNode node = (TreeNode)e.Data.GetData(typeof(System.Windows.Forms.TreeNode));
                    SuperPopulateGridFromTree(node);
                }
            else
            {
                    // Retrieve the client coordinates of the drop location.
                    Point clientPoint = dataGridOnLineEdit.PointToClient(new Point(e.X, e.Y));

                    // Get the row index of the item the mouse is below. 
                    rowIndexOfItemUnderMouseToDrop =
                        dataGridOnLineEdit.HitTest(clientPoint.X, clientPoint.Y).RowIndex;

                    // If the drag operation was a move then remove and insert the row.

                    DataGridViewRow rowToMove = e.Data.GetData(
                        typeof(System.Windows.Forms.DataGridViewRow)) as DataGridViewRow;


                    // Move row at rowIndexFromMouseDown to drop location.
                    if (rowIndexOfItemUnderMouseToDrop >= 0 && rowToMove.Index >= 0)
                    {
                        // The row is removed at the index saved on mouse down, not at
                        // rowToMove.Index; the two must name the same row or another row is
                        // removed.
                        dataGridOnLineEdit.Rows.RemoveAt(rowIndexFromMouseDown);

                        // After the removal the grid has one row fewer, so a drop index at or past
                        // the new count means the row goes to the end.
                        if (rowIndexOfItemUnderMouseToDrop >= dataGridOnLineEdit.Rows.Count)
                        {
                            dataGridOnLineEdit.Rows.Add(rowToMove);
                        }
                        else
                        {
                            dataGridOnLineEdit.Rows.Insert(rowIndexOfItemUnderMouseToDrop, rowToMove);
                        }
                    }
                }           
        }

        #endregion


    }
}
