using System.Windows.Forms;
using System.Windows.Forms.DataVisualization;
using System.Windows.Forms.DataVisualization.Charting;
using System.Runtime;
using ModbusEditor.Services;
using Watlow.EZZone.Watbus;
using System.Management;

namespace ModbusEditor
{
    public partial class Form1 : Form
    {
    }

    /// <summary>
    /// Static slots shared across the whole process; both stay null until something assigns them.
    /// </summary>
    public static class ReportInfo
    {
        public static DataGridViewRow LastRow = null;
        public static TreeNode LastNode = null;
    }
}
