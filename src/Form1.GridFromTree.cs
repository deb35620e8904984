/*
 * Turns a node dragged from treeViewOnLineEdit into rows appended to dataGridOnLineEdit, and
 * queues written cells for CellClearTimer. SuperPopulateGridFromTree returns early in four cases:
 * while the initial loading message shows, when a "Setup" CSV format is chosen, when the selected
 * node's location is grayed out, or when a STRING parameter is dragged while BtnSortOnLineEdit is
 * enabled. Otherwise it takes a starting register from the last grid rows and adds rows by tree
 * level. A level 1 node expands every class child over its discovered instances, a level 2 class
 * node expands itself, and a level 3 instance node adds one row. Each row gets a register, CIP
 * addressing, descriptive columns and a compact token. MarkValueAsWritten only enqueues a cell and
 * restarts CellClearTimer.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Management;
using System.Linq;
using System.Media;

namespace ModbusEditor
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// The tree is read by level: the level 0 node's Tag is a DeviceClass, level 2 class nodes
        /// and level 3 instance nodes carry ModbusGridInfo tags, and level 1 nodes group class
        /// nodes. The method relies on that shape for its casts. Rows are only ever appended, never
        /// replaced, so dragging the same node twice adds duplicate rows with fresh registers.
        /// </summary>
        private void SuperPopulateGridFromTree(TreeNode DraggedTreeNode)
        {
          
            DeviceClass DevObj;
            string[] classInfoArray = null;
            int ModbusOffset;

            // RowOffset counts rows added by this call, starting at 1, so computed registers
            // advance by 2 per row: ModbusOffset + 2, + 4, + 6 and so on.
            int RowOffset = 1;
            ClassInfoClass ClsInfo;
            // The exact label text is the signal that the initial poll is still running; the drop
            // is ignored silently, with no message.
            if (lblPleaseWait.Text == "Please wait while loading...")
            {
                return; //don't let them drag and drop before the initial poll is complete
            }
            else if (cbCsvFormatSelect.Text.Contains("Setup"))
            {
                // A format whose name contains "Setup" does not accept parameters. Both combo
                // boxes are re-enabled here because a successful add disables them at the end of
                // this method, and this is how the user gets them back.
                lblExportResults.Text = "Please select a Data Log or Modbus file format to allow adding parameters.";
                lblExportResults.BackColor = Color.Red;
                lblExportResults.Refresh();
                cbCsvFormatSelect.Enabled = true;
                cbLocationSelector.Enabled = true;
                return;
            }
            else
            {
                // Clears any earlier error so a successful drop leaves no stale red message.
                lblExportResults.Text = "";
                lblExportResults.BackColor = SystemColors.Control;
                lblExportResults.Refresh();
                // The check uses the tree's SelectedNode, not DraggedTreeNode, and climbs as many
                // parents as its level to reach the level 0 location node; a level 0 selection is
                // not checked. LightGray on that ancestor marks a location that is not active.
                if ((treeViewOnLineEdit.SelectedNode.Level == 3 && treeViewOnLineEdit.SelectedNode.Parent.Parent.Parent.ForeColor == Color.LightGray) || //light gray means not active per menus
                    (treeViewOnLineEdit.SelectedNode.Level == 2 && treeViewOnLineEdit.SelectedNode.Parent.Parent.ForeColor == Color.LightGray) ||
                    (treeViewOnLineEdit.SelectedNode.Level == 1 && treeViewOnLineEdit.SelectedNode.Parent.ForeColor == Color.LightGray))
                {
                    lblExportResults.Text = "Please select a parameter from an active Location. Select via the Location menu.";
                    lblExportResults.BackColor = Color.Red;
                    lblExportResults.Refresh();
                    return;
                }

                // The STRING rejection for a level 3 node reads DataType from its parent class
                // node, because the instance node's own tag is not consulted for type. The message
                // goes to lblPleaseWait, not lblExportResults.
                if (DraggedTreeNode.TreeView.Name == "treeViewOnLineEdit" && DraggedTreeNode.Level == 3)
                {
                    if (BtnSortOnLineEdit.Enabled && ((ModbusGridInfo)DraggedTreeNode.Parent.Tag).DataType == "STRING")
                    {
                        lblPleaseWait.Text = "Strings not allowed with Modbus.";
                        lblPleaseWait.BackColor = Color.Red;
                        return;
                    }
                }
                // A level 2 node carries the class data type on its own tag. Level 1 nodes are not
                // rejected here; their STRING classes are skipped one by one in the loop below.
                if (DraggedTreeNode.TreeView.Name == "treeViewOnLineEdit" && DraggedTreeNode.Level == 2)
                {
                    if (BtnSortOnLineEdit.Enabled && ((ModbusGridInfo)DraggedTreeNode.Tag).DataType == "STRING")
                    {
                        lblPleaseWait.Text = "Strings not allowed with Modbus.";
                        lblPleaseWait.BackColor = Color.Red;
                        return;
                    }
                }




                // These columns are addressed by name, unlike the cell writes below, which use the
                // *_COL index constants.
                dataGridOnLineEdit.Columns["ClassName"].Visible = true;
                dataGridOnLineEdit.Columns["DeviceName"].Visible = true;
                dataGridOnLineEdit.Columns["DataType"].Visible = true;
                dataGridOnLineEdit.Columns["RegisterCount"].Visible = true;
                dataGridOnLineEdit.Columns["Access"].Visible = true;

                // ModbusOffset is the register of the last filled row. An empty grid uses -2 so
                // the first computed register is -2 + 1 * 2 = 0.
                if (dataGridOnLineEdit.RowCount == 0)
                {
                    ModbusOffset = -2;
                }
                else
                {
                    // Any exception while reading the last rows falls back to -2, restarting
                    // computed numbering at 0 instead of aborting the drop.
                    try
                    {
                        // Every write below targets Rows.Count - 2 right after Rows.Add(), which
                        // assumes a trailing blank new-row. So the last row is usually empty, and
                        // the second-to-last row holds the latest register.
                        if (dataGridOnLineEdit.Rows[dataGridOnLineEdit.RowCount - 1].Cells[REGISTER_COL].Value != null &&
                            dataGridOnLineEdit.Rows[dataGridOnLineEdit.RowCount - 1].Cells[REGISTER_COL].Value.ToString() != "")
                        {         
                            // A non-numeric register cell also restarts numbering at 0. If the
                            // last register is 40, for example, new rows get 42, 44 and so on.
                            if (!int.TryParse(dataGridOnLineEdit.Rows[dataGridOnLineEdit.RowCount - 1].Cells[REGISTER_COL].Value.ToString(), out ModbusOffset))
                            {
                                ModbusOffset = -2;
                            }
                        }
                        else
                        {
                            // The RowCount >= 2 test keeps the fallback lookup from indexing row
                            // -1 in a one-row grid.
                            if (dataGridOnLineEdit.RowCount >= 2 &&
                                dataGridOnLineEdit.Rows[dataGridOnLineEdit.RowCount - 2].Cells[REGISTER_COL].Value != null &&
                            dataGridOnLineEdit.Rows[dataGridOnLineEdit.RowCount - 2].Cells[REGISTER_COL].Value.ToString() != "")
                            {
                                if (!int.TryParse(dataGridOnLineEdit.Rows[dataGridOnLineEdit.RowCount - 2].Cells[REGISTER_COL].Value.ToString(), out ModbusOffset))
                                {
                                    ModbusOffset = -2;
                                }
                            }
                            else
                            {
                                ModbusOffset = -2;
                            }
                        }
                    }
                    catch
                    {
                        ModbusOffset = -2;
                    }
                }

                // A level 1 node is a group under a device. Every class child is expanded, and its
                // device object comes from the level 0 parent's tag.
                if (DraggedTreeNode.TreeView.Name == "treeViewOnLineEdit" && DraggedTreeNode.Level == 1)
                {
                    DevObj = (DeviceClass)DraggedTreeNode.Parent.Tag;
                    
                    foreach (TreeNode classNode in DraggedTreeNode.Nodes)
                    {
                        // The class's discovered instance list is found by matching
                        // WatbusClassTreeIndex to the class node's ClassTreeIndex. List.Find
                        // returns the first such entry.
                        ClsInfo = DevObj.DiscoveredClasses.Find(delegate (ClassInfoClass a) { return a.WatbusClassTreeIndex == ((ModbusGridInfo)classNode.Tag).ClassTreeIndex; });

                        byte Inst;
                        // chIndex2 walks the class node's child instance nodes in step with
                        // InstanceList. The nth instance byte is paired with the nth child node
                        // for its register, representation and value.
                        int chIndex2 = 0;
                        foreach (byte Item in ClsInfo.InstanceList)
                        {
                            Inst = Item;
                            // DataType comes from the class node, so a STRING class has all of its
                            // instances skipped while the sort button is enabled. chIndex2 still
                            // advances, and RowOffset does not, so no register gap appears.
                            if (BtnSortOnLineEdit.Enabled && ((ModbusGridInfo)classNode.Tag).DataType == "STRING")
                            {
                                chIndex2++;
                                continue;
                            }

                            // The row just added sits at Rows.Count - 2, in front of the blank
                            // new-row.
                            dataGridOnLineEdit.Rows.Add();
                            // The device's own register is used only when cbUseDeviceAddresses is
                            // checked and the instance node's Register is not 999999. Otherwise
                            // the register continues from ModbusOffset by RowOffset * 2.
                            if (cbUseDeviceAddresses.Checked && ((ModbusGridInfo)classNode.Nodes[chIndex2].Tag).Register != 999999)
                                dataGridOnLineEdit.Rows[dataGridOnLineEdit.Rows.Count - 2].Cells[REGISTER_COL].Value = ((ModbusGridInfo)classNode.Nodes[chIndex2].Tag).Register;
                            else
                                dataGridOnLineEdit.Rows[dataGridOnLineEdit.Rows.Count - 2].Cells[REGISTER_COL].Value = ModbusOffset + (RowOffset * 2);



                            // The header is the class node's MemberInfo, a space, and the instance
                            // number, so MemberInfo "Temp" with instance 3 gives "Temp 3".
                            dataGridOnLineEdit.Rows[dataGridOnLineEdit.Rows.Count - 2].Cells[HEADER_COL].Value = ((ModbusGridInfo)classNode.Tag).MemberInfo + " " + Inst.ToString();
                            dataGridOnLineEdit.Rows[dataGridOnLineEdit.Rows.Count - 2].Cells[BUS_COL].Value= ((ModbusGridInfo)classNode.Tag).Bus.ToString();
                            dataGridOnLineEdit.Rows[dataGridOnLineEdit.Rows.Count - 2].Cells[SEGMENT_COL].Value= ((ModbusGridInfo)classNode.Tag).Segment.ToString();
                            // RMAP devices always get zone "0"; other devices copy the class
                            // node's Zone.
                            if (DevObj.Type == "RMAP")
                                dataGridOnLineEdit.Rows[dataGridOnLineEdit.Rows.Count - 2].Cells[ZONE_COL].Value = "0";
                            else
                                dataGridOnLineEdit.Rows[dataGridOnLineEdit.Rows.Count - 2].Cells[ZONE_COL].Value = ((ModbusGridInfo)classNode.Tag).Zone.ToString();
                            // ClassInfo is split on ':' and only the first piece is used, for the
                            // class name column and the token below.
                            try
                            {
                                classInfoArray = ((ModbusGridInfo)classNode.Tag).ClassInfo.Split(new char[] { ':' });
                            }
                            catch
                            {
                                classInfoArray[0] = ((ModbusGridInfo)classNode.Tag).ClassInfo;
                            }
                            // IndexOf returns -1 when "CIP:" is absent, and adding 4 gives 3,
                            // hence the > 3 test. For the text "Dev CIP:5", IndexOf is 4 and
                            // PortIndex is 8, so "5" goes to the CIP class column. Without the
                            // marker, "100" is written.
                            int PortIndex = DraggedTreeNode.Text.IndexOf("CIP:") + 4;
                            if (PortIndex > 3) //we found the CIP port!
                                dataGridOnLineEdit.Rows[dataGridOnLineEdit.Rows.Count - 2].Cells[CIP_CLASS_COL].Value = DraggedTreeNode.Text.Substring(PortIndex, DraggedTreeNode.Text.Length - PortIndex);
                            else
                                dataGridOnLineEdit.Rows[dataGridOnLineEdit.Rows.Count - 2].Cells[CIP_CLASS_COL].Value = "100";
                            // CIP instance and INSTANCE_COL both hold the instance byte, and CIP
                            // attribute and MEMBER_COL both hold Member, so the CIP and native
                            // addressing columns stay aligned.
                            dataGridOnLineEdit.Rows[dataGridOnLineEdit.Rows.Count - 2].Cells[CIP_INSTANCE_COL].Value = Inst.ToString();
                            dataGridOnLineEdit.Rows[dataGridOnLineEdit.Rows.Count - 2].Cells[CIP_ATTRIBUTE_COL].Value = ((ModbusGridInfo)classNode.Tag).Member.ToString();
                            // The implicit column always starts blank for new rows.
                            dataGridOnLineEdit.Rows[dataGridOnLineEdit.Rows.Count - 2].Cells[CIP_IMPLICIT_COL].Value = "";
                            dataGridOnLineEdit.Rows[dataGridOnLineEdit.Rows.Count - 2].Cells[CLASS_COL].Value = ((ModbusGridInfo)classNode.Tag).Class.ToString();
                            dataGridOnLineEdit.Rows[dataGridOnLineEdit.Rows.Count - 2].Cells[INSTANCE_COL].Value = Inst.ToString();
                            dataGridOnLineEdit.Rows[dataGridOnLineEdit.Rows.Count - 2].Cells[MEMBER_COL].Value = ((ModbusGridInfo)classNode.Tag).Member.ToString();
                            dataGridOnLineEdit.Rows[dataGridOnLineEdit.Rows.Count - 2].Cells[REFRESH_COL].Value = ((ModbusGridInfo)classNode.Tag).RefreshCount.ToString();
                          
                                // The description starts out as the same text as the header.
                                dataGridOnLineEdit.Rows[dataGridOnLineEdit.Rows.Count - 2].Cells[DESCRIPTION_COL].Value = ((ModbusGridInfo)classNode.Tag).MemberInfo + " " + Inst.ToString();
                          
                            dataGridOnLineEdit.Rows[dataGridOnLineEdit.Rows.Count - 2].Cells[CLASS_NAME_COL].Value = classInfoArray[0];
                            dataGridOnLineEdit.Rows[dataGridOnLineEdit.Rows.Count - 2].Cells[DEVICE_NAME_COL].Value = ((ModbusGridInfo)classNode.Tag).DeviceInfo;
                            dataGridOnLineEdit.Rows[dataGridOnLineEdit.Rows.Count - 2].Cells[FORMAT_COL].Value = ((ModbusGridInfo)classNode.Tag).FormatInfo;
                            if (((ModbusGridInfo)classNode.Tag).DataType == "Unknown")
                                dataGridOnLineEdit.Rows[dataGridOnLineEdit.Rows.Count - 2].Cells[DATA_TYPE_COL].Value = ((ModbusGridInfo)classNode.Tag).DataType;
                            dataGridOnLineEdit.Rows[dataGridOnLineEdit.Rows.Count - 2].Cells[DATA_TYPE_COL].Value = ((ModbusGridInfo)classNode.Tag).DataType;
                            // Access and word count come from the class node, so every instance of
                            // a class shares them.
                            dataGridOnLineEdit.Rows[dataGridOnLineEdit.Rows.Count - 2].Cells[ACCESS_COL].Value = ((ModbusGridInfo)classNode.Tag).Access;
                            dataGridOnLineEdit.Rows[dataGridOnLineEdit.Rows.Count - 2].Cells[REGISTER_COUNT_COL].Value = ((ModbusGridInfo)classNode.Tag).WordCount;
                            // At this level both representation and value come from the instance
                            // node picked by chIndex2. The level 2 branch takes representation
                            // from the class node instead.
                            dataGridOnLineEdit.Rows[dataGridOnLineEdit.Rows.Count - 2].Cells[REPR_COL].Value = ((ModbusGridInfo)classNode.Nodes[chIndex2].Tag).Representation.ToString();
                            dataGridOnLineEdit.Rows[dataGridOnLineEdit.Rows.Count - 2].Cells[VALUE_COL].Value = ((ModbusGridInfo)classNode.Nodes[chIndex2].Tag).ValueString;
                            // Only the first three characters of the class name go into the token;
                            // shorter names are used whole, so Substring never runs past the end.
                            string ClassName = classInfoArray[0].Length > 3 ? classInfoArray[0].Substring(0, 3) : classInfoArray[0];
                            // The token joins "Z", zone, short class name, class, MemberInfo,
                            // member, "I" and instance. Zone 1, "Ana", class 4, "Set Point",
                            // member 2 and instance 3 give "Z1Ana4Set Point2I3", and the next two
                            // lines turn that into "Z1Ana4SetPoint2I3".
                            string UDID = "Z" + ((ModbusGridInfo)classNode.Tag).Zone.ToString() +
                                         ClassName +
                                         ((ModbusGridInfo)classNode.Tag).Class.ToString() +
                                         ((ModbusGridInfo)classNode.Tag).MemberInfo +
                                         ((ModbusGridInfo)classNode.Tag).Member.ToString() + "I" +
                                         Inst.ToString();
                            // Only '/' and spaces are removed; any other punctuation in MemberInfo
                            // stays in the token.
                            UDID = UDID.Replace("/", "");
                            dataGridOnLineEdit.Rows[dataGridOnLineEdit.Rows.Count - 2].Cells[TOKEN_COL].Value = UDID.Replace(" ", "");
                            // RowOffset moves only when a row was actually added, while chIndex2
                            // moves for every instance so it stays paired with InstanceList.
                            RowOffset++;
                            chIndex2++;
                        }
                    }
                }
                // A level 2 node is one class. Its device is the level 0 grandparent, and its
                // instances come from the matching discovered class entry.
                if (DraggedTreeNode.TreeView.Name == "treeViewOnLineEdit" && DraggedTreeNode.Level == 2)
                {
                    DevObj = (DeviceClass)DraggedTreeNode.Parent.Parent.Tag;
                    ClsInfo = DevObj.DiscoveredClasses.Find(delegate (ClassInfoClass a) { return a.WatbusClassTreeIndex == ((ModbusGridInfo)DraggedTreeNode.Tag).ClassTreeIndex; });

                    byte Inst;
                    // This repeats the earlier STRING rejection as a guard, so the whole class is
                    // skipped rather than its instances one at a time.
                    if (!BtnSortOnLineEdit.Enabled || ((ModbusGridInfo)DraggedTreeNode.Tag).DataType != "STRING")
                    {
                        // As in the level 1 branch, chIndex2 pairs each InstanceList byte with the
                        // dragged node's child at the same position.
                        int chIndex2 = 0;
                        foreach (byte Item in ClsInfo.InstanceList)
                        {
                            Inst = Item;

                            dataGridOnLineEdit.Rows.Add();
                            // The device register comes from the instance child, and 999999 or an
                            // unchecked box falls back to the computed offset.
                            if (cbUseDeviceAddresses.Checked && ((ModbusGridInfo)DraggedTreeNode.Nodes[chIndex2].Tag).Register != 999999)
                                dataGridOnLineEdit.Rows[dataGridOnLineEdit.Rows.Count - 2].Cells[REGISTER_COL].Value = ((ModbusGridInfo)DraggedTreeNode.Nodes[chIndex2].Tag).Register;
                            else
                                dataGridOnLineEdit.Rows[dataGridOnLineEdit.Rows.Count - 2].Cells[REGISTER_COL].Value = ModbusOffset + (RowOffset * 2);

                            dataGridOnLineEdit.Rows[dataGridOnLineEdit.Rows.Count - 2].Cells[HEADER_COL].Value = ((ModbusGridInfo)DraggedTreeNode.Tag).MemberInfo + " " + Inst.ToString();
                            dataGridOnLineEdit.Rows[dataGridOnLineEdit.Rows.Count - 2].Cells[BUS_COL].Value = ((ModbusGridInfo)DraggedTreeNode.Tag).Bus.ToString();
                            dataGridOnLineEdit.Rows[dataGridOnLineEdit.Rows.Count - 2].Cells[SEGMENT_COL].Value = ((ModbusGridInfo)DraggedTreeNode.Tag).Segment.ToString();
                            if (DevObj.Type == "RMAP")
                                dataGridOnLineEdit.Rows[dataGridOnLineEdit.Rows.Count - 2].Cells[ZONE_COL].Value = "0";
                            else
                                dataGridOnLineEdit.Rows[dataGridOnLineEdit.Rows.Count - 2].Cells[ZONE_COL].Value = ((ModbusGridInfo)DraggedTreeNode.Tag).Zone.ToString();
                            try
                            {
                                classInfoArray = ((ModbusGridInfo)DraggedTreeNode.Tag).ClassInfo.Split(new char[] { ':' });
                            }
                            catch
                            {
                                classInfoArray[0] = ((ModbusGridInfo)DraggedTreeNode.Tag).ClassInfo;
                            }
                            // The CIP port text is read from the level 1 parent, the same node
                            // whose own text is used when that level is dragged.
                            int PortIndex = DraggedTreeNode.Parent.Text.IndexOf("CIP:") + 4;
                            if (PortIndex > 3) //we found the CIP port!
                                dataGridOnLineEdit.Rows[dataGridOnLineEdit.Rows.Count - 2].Cells[CIP_CLASS_COL].Value = DraggedTreeNode.Parent.Text.Substring(PortIndex, DraggedTreeNode.Parent.Text.Length - PortIndex);
                            else
                                dataGridOnLineEdit.Rows[dataGridOnLineEdit.Rows.Count - 2].Cells[CIP_CLASS_COL].Value = "100";
                            dataGridOnLineEdit.Rows[dataGridOnLineEdit.Rows.Count - 2].Cells[CIP_INSTANCE_COL].Value = Inst.ToString();
                            dataGridOnLineEdit.Rows[dataGridOnLineEdit.Rows.Count - 2].Cells[CIP_ATTRIBUTE_COL].Value = ((ModbusGridInfo)DraggedTreeNode.Tag).Member.ToString();
                            dataGridOnLineEdit.Rows[dataGridOnLineEdit.Rows.Count - 2].Cells[CIP_IMPLICIT_COL].Value = "";
                            dataGridOnLineEdit.Rows[dataGridOnLineEdit.Rows.Count - 2].Cells[CLASS_COL].Value = ((ModbusGridInfo)DraggedTreeNode.Tag).Class.ToString();
                            dataGridOnLineEdit.Rows[dataGridOnLineEdit.Rows.Count - 2].Cells[INSTANCE_COL].Value = Inst.ToString();
                            dataGridOnLineEdit.Rows[dataGridOnLineEdit.Rows.Count - 2].Cells[MEMBER_COL].Value = ((ModbusGridInfo)DraggedTreeNode.Tag).Member.ToString();
                            dataGridOnLineEdit.Rows[dataGridOnLineEdit.Rows.Count - 2].Cells[REFRESH_COL].Value = ((ModbusGridInfo)DraggedTreeNode.Tag).RefreshCount.ToString();
                                dataGridOnLineEdit.Rows[dataGridOnLineEdit.Rows.Count - 2].Cells[DESCRIPTION_COL].Value = ((ModbusGridInfo)DraggedTreeNode.Tag).MemberInfo + " " + Inst.ToString();
                          
                            dataGridOnLineEdit.Rows[dataGridOnLineEdit.Rows.Count - 2].Cells[CLASS_NAME_COL].Value = classInfoArray[0];
                            dataGridOnLineEdit.Rows[dataGridOnLineEdit.Rows.Count - 2].Cells[DEVICE_NAME_COL].Value = ((ModbusGridInfo)DraggedTreeNode.Tag).DeviceInfo;
                            dataGridOnLineEdit.Rows[dataGridOnLineEdit.Rows.Count - 2].Cells[FORMAT_COL].Value = ((ModbusGridInfo)DraggedTreeNode.Tag).FormatInfo;
                            dataGridOnLineEdit.Rows[dataGridOnLineEdit.Rows.Count - 2].Cells[DATA_TYPE_COL].Value = ((ModbusGridInfo)DraggedTreeNode.Tag).DataType;
                            dataGridOnLineEdit.Rows[dataGridOnLineEdit.Rows.Count - 2].Cells[ACCESS_COL].Value = ((ModbusGridInfo)DraggedTreeNode.Tag).Access;
                            dataGridOnLineEdit.Rows[dataGridOnLineEdit.Rows.Count - 2].Cells[REGISTER_COUNT_COL].Value = ((ModbusGridInfo)DraggedTreeNode.Tag).WordCount;
                            // Representation comes from the class node here, while value still
                            // comes from the instance child.
                            dataGridOnLineEdit.Rows[dataGridOnLineEdit.Rows.Count - 2].Cells[REPR_COL].Value = ((ModbusGridInfo)DraggedTreeNode.Tag).Representation.ToString();
                            dataGridOnLineEdit.Rows[dataGridOnLineEdit.Rows.Count - 2].Cells[VALUE_COL].Value = ((ModbusGridInfo)DraggedTreeNode.Nodes[chIndex2].Tag).ValueString;
                            // The token is built the same way as in the level 1 branch, from the
                            // class node's fields and the instance byte.
                            string ClassName = classInfoArray[0].Length > 3 ? classInfoArray[0].Substring(0, 3) : classInfoArray[0];
                            string UDID = "Z" + ((ModbusGridInfo)DraggedTreeNode.Tag).Zone.ToString() +
                                         ClassName +
                                         ((ModbusGridInfo)DraggedTreeNode.Tag).Class.ToString() +
                                         ((ModbusGridInfo)DraggedTreeNode.Tag).MemberInfo +
                                         ((ModbusGridInfo)DraggedTreeNode.Tag).Member.ToString() + "I" +
                                         Inst.ToString();
                            UDID = UDID.Replace("/", "");
                            dataGridOnLineEdit.Rows[dataGridOnLineEdit.Rows.Count - 2].Cells[TOKEN_COL].Value = UDID.Replace(" ", "");
                            RowOffset++;
                            chIndex2++;
                        }
                    }
                }
                // A level 3 node is a single instance. Its number comes from its own tag's
                // Instance, not from InstanceList, and class-wide fields come from the parent
                // class node.
                if (DraggedTreeNode.TreeView.Name == "treeViewOnLineEdit" && DraggedTreeNode.Level == 3)
                {
                    // The STRING test reads the parent class's DataType, matching the early
                    // rejection above.
                    if (!BtnSortOnLineEdit.Enabled || ((ModbusGridInfo)DraggedTreeNode.Parent.Tag).DataType != "STRING")
                    {
                        // The device is the level 0 node three parents up.
                        DevObj = (DeviceClass)DraggedTreeNode.Parent.Parent.Parent.Tag;

                        dataGridOnLineEdit.Rows.Add();
                        // The device register, and its 999999 fallback, are read from the dragged
                        // instance node itself.
                        if (cbUseDeviceAddresses.Checked && ((ModbusGridInfo)DraggedTreeNode.Tag).Register != 999999)
                            dataGridOnLineEdit.Rows[dataGridOnLineEdit.Rows.Count - 2].Cells[REGISTER_COL].Value = ((ModbusGridInfo)DraggedTreeNode.Tag).Register;
                        else
                            dataGridOnLineEdit.Rows[dataGridOnLineEdit.Rows.Count - 2].Cells[REGISTER_COL].Value = ModbusOffset + (RowOffset * 2);

                        dataGridOnLineEdit.Rows[dataGridOnLineEdit.Rows.Count - 2].Cells[HEADER_COL].Value = ((ModbusGridInfo)DraggedTreeNode.Parent.Tag).MemberInfo + " " + ((ModbusGridInfo)DraggedTreeNode.Tag).Instance.ToString();
                        dataGridOnLineEdit.Rows[dataGridOnLineEdit.Rows.Count - 2].Cells[BUS_COL].Value = ((ModbusGridInfo)DraggedTreeNode.Parent.Tag).Bus.ToString();
                        dataGridOnLineEdit.Rows[dataGridOnLineEdit.Rows.Count - 2].Cells[SEGMENT_COL].Value = ((ModbusGridInfo)DraggedTreeNode.Parent.Tag).Segment.ToString();
                        if (DevObj.Type == "RMAP")
                            dataGridOnLineEdit.Rows[dataGridOnLineEdit.Rows.Count - 2].Cells[ZONE_COL].Value = "0";
                        else
                            dataGridOnLineEdit.Rows[dataGridOnLineEdit.Rows.Count - 2].Cells[ZONE_COL].Value = ((ModbusGridInfo)DraggedTreeNode.Parent.Tag).Zone.ToString();
                        try
                        {
                            classInfoArray = ((ModbusGridInfo)DraggedTreeNode.Parent.Tag).ClassInfo.Split(new char[] { ':' });
                        }
                        catch
                        {
                            classInfoArray[0] = ((ModbusGridInfo)DraggedTreeNode.Parent.Tag).ClassInfo;
                        }
                        // The CIP marker is looked up on the level 1 grandparent.
                        int PortIndex = DraggedTreeNode.Parent.Parent.Text.IndexOf("CIP:") + 4;
                        if (PortIndex > 3) //we found the CIP port!
                            dataGridOnLineEdit.Rows[dataGridOnLineEdit.Rows.Count - 2].Cells[CIP_CLASS_COL].Value = DraggedTreeNode.Parent.Parent.Text.Substring(PortIndex, DraggedTreeNode.Parent.Parent.Text.Length - PortIndex);
                        else
                            dataGridOnLineEdit.Rows[dataGridOnLineEdit.Rows.Count - 2].Cells[CIP_CLASS_COL].Value = "100";

                        dataGridOnLineEdit.Rows[dataGridOnLineEdit.Rows.Count - 2].Cells[CIP_INSTANCE_COL].Value = ((ModbusGridInfo)DraggedTreeNode.Tag).Instance.ToString();
                        dataGridOnLineEdit.Rows[dataGridOnLineEdit.Rows.Count - 2].Cells[CIP_ATTRIBUTE_COL].Value = ((ModbusGridInfo)DraggedTreeNode.Parent.Tag).Member.ToString();
                        dataGridOnLineEdit.Rows[dataGridOnLineEdit.Rows.Count - 2].Cells[CIP_IMPLICIT_COL].Value = "";
                        dataGridOnLineEdit.Rows[dataGridOnLineEdit.Rows.Count - 2].Cells[CLASS_COL].Value = ((ModbusGridInfo)DraggedTreeNode.Parent.Tag).Class.ToString();
                        dataGridOnLineEdit.Rows[dataGridOnLineEdit.Rows.Count - 2].Cells[INSTANCE_COL].Value = ((ModbusGridInfo)DraggedTreeNode.Tag).Instance.ToString();
                        dataGridOnLineEdit.Rows[dataGridOnLineEdit.Rows.Count - 2].Cells[MEMBER_COL].Value = ((ModbusGridInfo)DraggedTreeNode.Parent.Tag).Member.ToString();
                        dataGridOnLineEdit.Rows[dataGridOnLineEdit.Rows.Count - 2].Cells[REFRESH_COL].Value = ((ModbusGridInfo)DraggedTreeNode.Parent.Tag).RefreshCount.ToString();
                            dataGridOnLineEdit.Rows[dataGridOnLineEdit.Rows.Count - 2].Cells[DESCRIPTION_COL].Value = ((ModbusGridInfo)DraggedTreeNode.Parent.Tag).MemberInfo + " " + ((ModbusGridInfo)DraggedTreeNode.Tag).Instance.ToString();
                        dataGridOnLineEdit.Rows[dataGridOnLineEdit.Rows.Count - 2].Cells[CLASS_NAME_COL].Value = classInfoArray[0];
                        dataGridOnLineEdit.Rows[dataGridOnLineEdit.Rows.Count - 2].Cells[DEVICE_NAME_COL].Value = ((ModbusGridInfo)DraggedTreeNode.Parent.Tag).DeviceInfo;
                        dataGridOnLineEdit.Rows[dataGridOnLineEdit.Rows.Count - 2].Cells[FORMAT_COL].Value = ((ModbusGridInfo)DraggedTreeNode.Parent.Tag).FormatInfo;
                        dataGridOnLineEdit.Rows[dataGridOnLineEdit.Rows.Count - 2].Cells[DATA_TYPE_COL].Value = ((ModbusGridInfo)DraggedTreeNode.Parent.Tag).DataType;
                        dataGridOnLineEdit.Rows[dataGridOnLineEdit.Rows.Count - 2].Cells[ACCESS_COL].Value = ((ModbusGridInfo)DraggedTreeNode.Parent.Tag).Access;
                        dataGridOnLineEdit.Rows[dataGridOnLineEdit.Rows.Count - 2].Cells[REGISTER_COUNT_COL].Value = ((ModbusGridInfo)DraggedTreeNode.Parent.Tag).WordCount;
                        dataGridOnLineEdit.Rows[dataGridOnLineEdit.Rows.Count - 2].Cells[REPR_COL].Value = ((ModbusGridInfo)DraggedTreeNode.Parent.Tag).Representation.ToString();
                        // Only the value comes from the instance node; representation, type,
                        // access and word count are the class node's.
                        dataGridOnLineEdit.Rows[dataGridOnLineEdit.Rows.Count - 2].Cells[VALUE_COL].Value = ((ModbusGridInfo)DraggedTreeNode.Tag).ValueString;
                        string ClassName = classInfoArray[0].Length > 3 ? classInfoArray[0].Substring(0, 3) : classInfoArray[0];
                        // Same token layout as the other branches, with the instance taken from
                        // the node's Instance field.
                        string UDID = "Z" + ((ModbusGridInfo)DraggedTreeNode.Parent.Tag).Zone.ToString() +
                                      ClassName +
                                      ((ModbusGridInfo)DraggedTreeNode.Parent.Tag).Class.ToString() +
                                      ((ModbusGridInfo)DraggedTreeNode.Parent.Tag).MemberInfo +
                                      ((ModbusGridInfo)DraggedTreeNode.Parent.Tag).Member.ToString() + "I" +
                                      ((ModbusGridInfo)DraggedTreeNode.Tag).Instance.ToString();
                        UDID = UDID.Replace("/", "");
                        dataGridOnLineEdit.Rows[dataGridOnLineEdit.Rows.Count - 2].Cells[TOKEN_COL].Value = UDID.Replace(" ", "");
                        RowOffset++;
                    }
                }
               
                // Scrolls so the last row, normally the blank new-row just after the added rows,
                // is in view.
                dataGridOnLineEdit.FirstDisplayedScrollingRowIndex = dataGridOnLineEdit.RowCount - 1;
                // After any successful pass both selectors are locked. Only the "Setup" branch
                // above turns them back on.
                cbCsvFormatSelect.Enabled = false; //make them use the slick context menu
                cbLocationSelector.Enabled = false; //make them use the context menus
                // RowHeaderSelect lets a click on a row header select the whole row while cells
                // stay individually selectable.
                dataGridOnLineEdit.SelectionMode = DataGridViewSelectionMode.RowHeaderSelect;
            }
        }
        #region Mark Value as Written Code
        /// <summary>
        /// Cells are queued in call order. Switching CellClearTimer off and on restarts its
        /// interval, so a burst of calls pushes the next tick back until the last one.
        /// </summary>
        public void MarkValueAsWritten(DataGridViewCell Cell)
        {
            CellClearQueue.Enqueue(Cell);
            CellClearTimer.Enabled = false;
            CellClearTimer.Enabled = true;
           
        }
        #endregion
    }
}
