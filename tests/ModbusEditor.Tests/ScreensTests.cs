/*
 * Opens two forms no other screen reaches, checks that they build from their resources and show,
 * and that the mask builder writes its result back to the cell it was given. Each form is shown
 * and DoEvents run so its load work completes before its fields are read by reflection.
 */
using System.Windows.Forms;
using Xunit;

namespace ModbusEditor.Tests
{
    /// <summary>Screens nothing opens yet: each builds from its resources and shows.</summary>
    public class ScreensTests
    {
        [Fact]
        public void MaskBuilderShowsTheMaskBitsAndSavesTheMaskBackToTheCell()
        {
            // A cell outside any grid is enough, since the form only reads and writes its Value
            // and Tag.
            DataGridViewTextBoxCell cell = new DataGridViewTextBoxCell();
            using (MaskBuilderForm form = new MaskBuilderForm("Faults", "0x45", cell))
            {
                form.Show();
                Application.DoEvents();
                Assert.Equal(16, form.Icon.Width);
                DataGridView bits = MainWindow.Field<DataGridView>(form, "dataGridViewMaskBits");
                // 0x45 has bit 0 set and bit 1 clear, hence Enabled then Disabled.
                Assert.Equal("Enabled", bits.Rows[0].Cells[1].Value);
                Assert.Equal("Disabled", bits.Rows[1].Cells[1].Value);
                // The mask is shown padded to four hex digits.
                Assert.Equal("0x0045", MainWindow.Field<TextBox>(form, "textBox1").Text);
                MainWindow.Field<Button>(form, "buttonSave").PerformClick();
            }
            Assert.Equal("0x0045", cell.Value);
            Assert.Equal("Edited", cell.Tag);
        }

        [Fact]
        public void CalibrationInstructionsShowTheirTextFromTheResources()
        {
            using (CalInstructionForm form = new CalInstructionForm())
            {
                form.Show();
                Application.DoEvents();
                Assert.Equal("Calibration instructions", MainWindow.Field<Label>(form, "label1").Text);
            }
        }
    }
}
