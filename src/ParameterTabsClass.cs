/*
 * Keeps a TabControl of parameter pages and finds pages by their tab text to fill or refresh their
 * grids. Initialize resets the control to one "New" page tied to a new device, and AddTab adds
 * named pages. BuildPage creates one grid row per parameter and links each row and its parameter
 * both ways. RefreshTab then rewrites the cells of existing rows without re-creating them. MyTabs
 * and Devices are public fields that must be assigned before use.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace ModbusEditor
{
    public class ParameterTabsClass
    {
        public TabControl MyTabs;
        public List<DeviceClass> Devices;

        public ParameterTabsClass()
        {
        }

        /// <summary>
        /// Removes every page, then adds one "New" page whose MyDevice is a new DeviceClass that is
        /// also appended to Devices.
        /// </summary>
        public void Initialize()
        {
            MyTabs.TabPages.Clear();

            ParameterTabControlClass MyPage;
            DeviceClass MyDevice = new DeviceClass();

            MyDevice.DeviceInfo.Name = "New";
            Devices.Add(MyDevice);
            MyPage = new ParameterTabControlClass();
            MyPage.MyDevice = MyDevice;
            MyPage.AllowDrop = true;

            MyPage.Text = "New";
            MyPage.ModelNumberDecoder.ModelNumber = "New";

            MyTabs.TabPages.Add(MyPage);
        }

        /// <summary>
        /// The name is both the tab text and the decoder's model number; FindTabByName matches on
        /// the text, so with duplicate names only the first page is ever found.
        /// </summary>
        public ParameterTabControlClass AddTab(string Name)
        {
            ParameterTabControlClass MyPage = new ParameterTabControlClass();
            MyPage.AllowDrop = true;

            MyPage.Text = Name;
            MyPage.ModelNumberDecoder.ModelNumber = Name;
            MyPage.RefreshFilterSettings();
            MyPage.FilterRequested = false;

            MyTabs.TabPages.Add(MyPage);
            return (MyPage);
        }

        /// <summary>
        /// False for an unknown tab name; true only when that page's grid has a DeviceClass in its
        /// Tag.
        /// </summary>
        public bool ReadyToBuild(string TabName)
        {
            DataGridView MyGrid = FindGridByTabName(TabName);
            if (MyGrid == null)
                return false;
            if (MyGrid.Tag is DeviceClass)
                return true;
            return false;
       }

        /// <summary>
        /// Clears the grid and adds one row per parameter. Each row's Tag holds its parameter,
        /// which the filter and RefreshTab use, and the row is also added to the parameter's
        /// MyGridRows. An unknown tab name returns with no change. MyParameterSet must be assigned.
        /// </summary>
        public void BuildPage(string TabName)
        {
            DataGridView MyGrid = FindGridByTabName(TabName);
            ParameterTabControlClass MyTab = FindTabByName(TabName);

            if (MyGrid == null)
                return;

            MyGrid.Rows.Clear();
            MyTab.labelFileName.Text = MyTab.MyParameterSet.LoadedFileName;
            foreach (ParameterClass PC in MyTab.MyParameterSet.Parameters)
            {
                int Index = MyGrid.Rows.Add();
                MyGrid.Rows[Index].Tag = PC;
                PC.MyGridRows.Add(MyGrid.Rows[Index]);
                MyGrid.Rows[Index].Cells[0].Value = PC.Name;
                MyGrid.Rows[Index].Cells[1].Value = PC.Value.String;
                MyGrid.Rows[Index].Cells[2].Value = PC.Value.EnumString;
                MyGrid.Rows[Index].Cells[3].Value = PC.Instance;
                MyGrid.Rows[Index].Cells[4].Value = PC.Access;
                MyGrid.Rows[Index].Cells[5].Value = PC.Class;
                MyGrid.Rows[Index].Cells[6].Value = PC.Member;
                // "X4" pads to four hex digits: index 0x2A05 shows as "0x2A05" and sub-index 5 as
                // "0x05".
                MyGrid.Rows[Index].Cells[7].Value = "0x"+PC.CoeIndex.ToString("X4");
                MyGrid.Rows[Index].Cells[8].Value = "0x"+PC.CoeSubIndex.ToString("X2");
                MyGrid.Rows[Index].Cells[9].Value = PC.SaveParameter.ToString();
                MyGrid.Rows[Index].Cells[10].Value = PC.Written;
                MyGrid.Rows[Index].Cells[11].Value = PC.Verified;
            }
        }

        /// <summary>
        /// Copies current parameter values into the same twelve cells as BuildPage, keeping rows,
        /// tags and visibility. Rows whose Tag is not a ParameterClass are skipped.
        /// </summary>
        public void RefreshTab(string TabName)
        {
            DataGridView MyGrid = FindGridByTabName(TabName);

            foreach (DataGridViewRow Row in MyGrid.Rows)
            {
                if (Row.Tag is ParameterClass)
                {
                    ParameterClass PC = (ParameterClass)Row.Tag;
                    Row.Cells[0].Value = PC.Name;
                    Row.Cells[1].Value = PC.Value.String;
                    Row.Cells[2].Value = PC.Value.EnumString;
                    Row.Cells[3].Value = PC.Instance;
                    Row.Cells[4].Value = PC.Access;
                    Row.Cells[5].Value = PC.Class;
                    Row.Cells[6].Value = PC.Member;
                    Row.Cells[7].Value = "0x" + PC.CoeIndex.ToString("X4");
                    Row.Cells[8].Value = "0x" + PC.CoeSubIndex.ToString("X2");
                    Row.Cells[9].Value = PC.SaveParameter.ToString();
                    Row.Cells[10].Value = PC.Written;
                    Row.Cells[11].Value = PC.Verified;
                }
            }
        }

        public ParameterTabControlClass FindTabByName(string TabName)
        {
            // The foreach casts every page to ParameterTabControlClass, so any other TabPage type
            // in MyTabs raises an InvalidCastException; the first page with matching text is
            // returned, or null.
            foreach (ParameterTabControlClass PTC in MyTabs.TabPages)
            {
                if (PTC.Text == TabName)
                {
                    return (PTC);
                }
            }
            return (null);
        }



        /// <summary>
        /// Returns null when no page has that text; otherwise returns that page's grid.
        /// </summary>
        public DataGridView FindGridByTabName(string TabName)
        {
            ParameterTabControlClass PTC = FindTabByName(TabName);
            if (PTC == null)
                return (null);
            return PTC.Grid;
        }
    }
}
