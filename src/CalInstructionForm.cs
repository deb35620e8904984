/*
 * Window showing one label whose text is read from the form's resources.
 */
using System.Windows.Forms;

namespace ModbusEditor
{
    public partial class CalInstructionForm : Form
    {
        public CalInstructionForm()
        {
            InitializeComponent();
        }
    }
}
