/*
 * Lets the user edit a seven-bit fault mask as a grid of Enabled/Disabled choices, then writes the
 * result back into a grid cell owned by the caller. The constructor parses the incoming hex text,
 * fills one row per bit and only then subscribes to value changes. Every change rebuilds the whole
 * mask from the seven rows and shows it as "0x" plus four hex digits. Save copies that text into
 * the caller's cell, marks the cell and disposes the form. Cancel only disposes it, so the
 * caller's cell keeps its old value.
 */
using System;
using System.Windows.Forms;

namespace ModbusEditor
{
    public partial class MaskBuilderForm : Form
    {
        /// <summary>
        /// Cell in the calling form that Save writes into; it is held from construction until Save.
        /// </summary>
        private DataGridViewCell ThisCell;
        /// <summary>
        /// Current mask: row 0 is bit 0x1, row 1 is 0x2, and so on up to row 6 at 0x40.
        /// </summary>
        uint FaultMask;
        public MaskBuilderForm(string Text, string MaskString, DataGridViewCell Cell)
        {
            string Value;
            // NumberStyles.HexNumber does not accept a "0x" prefix, so any prefix is cut off
            // first: "0x1F" parses as "1F", giving 31.
            if (MaskString.StartsWith("0x", StringComparison.CurrentCultureIgnoreCase))
                Value = MaskString.Substring(2);
            else
                Value = MaskString;
            uint mask;
            if (!uint.TryParse(Value, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.CurrentCulture, out mask)) return;
            InitializeComponent();
            FaultMask = mask;
            ThisCell = Cell;
            this.Text = Text;
            textBox1.Text = "0x" + FaultMask.ToString("X4");
            // Adds rows 0 to 6; PopulateCell and the change handler address them by these fixed
            // indices.
            dataGridViewMaskBits.Rows.Add(7);
            // Each row starts from its bit; for example, mask 0x0005 enables rows 0 and 2 and
            // disables the rest.
            PopulateCell(0, "Shorted Heater", (mask & 0x0001) == 0x0001);
            PopulateCell(1, "Open Heater", (mask & 0x0002) == 0x0002);
            PopulateCell(2, "Current Level", (mask & 0x0004) == 0x0004);
            PopulateCell(3, "Leakage Level", (mask & 0x0008) == 0x0008);
            PopulateCell(4, "Restance Shift", (mask & 0x0010) == 0x0010);
            PopulateCell(5, "Restance Out-of-Spec", (mask & 0x0020) == 0x0020);
            PopulateCell(6, "FET Over-Temp", (mask & 0x0040) == 0x0040);
            // Subscribed after the rows are filled, so setting the initial values does not run the
            // handler.
            dataGridViewMaskBits.CellValueChanged += new DataGridViewCellEventHandler(dataGridViewMaskBits_CellValueChanged);
        }

        void dataGridViewMaskBits_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            DataGridViewComboBoxCell MyCell = dataGridViewMaskBits.Rows[e.RowIndex].Cells[e.ColumnIndex] as DataGridViewComboBoxCell;
            if (MyCell.Value.ToString() == "Disabled")
                MyCell.Style.BackColor = System.Drawing.Color.LightGray;
            else
                MyCell.Style.BackColor = System.Drawing.Color.Lime;
            // The mask is rebuilt from all seven rows, not toggled, so bits above 0x40 are
            // dropped. A loaded 0x0105 stays as it is until any change, which makes it 0x0005.
            FaultMask = 0;
            if (dataGridViewMaskBits.Rows[0].Cells[1].Value as string == "Enabled")
                FaultMask += 0x1;
            if (dataGridViewMaskBits.Rows[1].Cells[1].Value as string == "Enabled")
                FaultMask += 0x2;
            if (dataGridViewMaskBits.Rows[2].Cells[1].Value as string == "Enabled")
                FaultMask += 0x4;
            if (dataGridViewMaskBits.Rows[3].Cells[1].Value as string == "Enabled")
                FaultMask += 0x8;
            if (dataGridViewMaskBits.Rows[4].Cells[1].Value as string == "Enabled")
                FaultMask += 0x10;
            if (dataGridViewMaskBits.Rows[5].Cells[1].Value as string == "Enabled")
                FaultMask += 0x20;
            if (dataGridViewMaskBits.Rows[6].Cells[1].Value as string == "Enabled")
                FaultMask += 0x40;
            // "X4" pads to four digits, so a mask of 5 is shown as "0x0005".
            textBox1.Text = "0x" + FaultMask.ToString("X4");
        }

        /// <summary>
        /// Sets the read-only label in column 0 and the combo in column 1, using the same
        /// Lime/LightGray colours as the change handler.
        /// </summary>
        private void PopulateCell(int Row, string Text, bool State)
        {
            dataGridViewMaskBits.Rows[Row].Cells[0].Value = Text;
            DataGridViewComboBoxCell Cell = dataGridViewMaskBits.Rows[Row].Cells[1] as DataGridViewComboBoxCell;
            if (State)
            {
                Cell.Value = "Enabled";
                Cell.Style.BackColor = System.Drawing.Color.Lime;
            }
            else
            {
                Cell.Value = "Disabled";
                Cell.Style.BackColor = System.Drawing.Color.LightGray;
            }
        }

        private void buttonSave_Click(object sender, EventArgs e)
        {
            // Writes the same four-digit text the form shows, then tags the cell "Edited" and
            // colours it pink.
            ThisCell.Value = "0x" + FaultMask.ToString("X4");
            ThisCell.Tag = "Edited";
            ThisCell.Style.BackColor = System.Drawing.Color.LightPink;
            Dispose();
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            Dispose();
        }
    }
}
