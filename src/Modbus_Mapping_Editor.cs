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

    /// <summary>
    /// Fields of the grid's CSV files and reports: a value holding a comma, a quote or a line break
    /// is written in quotes with its quotes doubled, and Split reads such a field back.
    /// </summary>
    public static class CsvText
    {
        public static string Field(object value)
        {
            string text = System.Convert.ToString(value);
            return text.IndexOfAny(new[] { ',', '"', '\r', '\n' }) < 0 ? text : "\"" + text.Replace("\"", "\"\"") + "\"";
        }

        /// <summary>The fields of one line; a quote opens a quoted field only at the field's start.</summary>
        public static string[] Split(string line)
        {
            var fields = new System.Collections.Generic.List<string>();
            var field = new System.Text.StringBuilder();
            bool quoted = false;
            for (int i = 0; i < line.Length; i++)
            {
                if (quoted && line[i] == '"' && i + 1 < line.Length && line[i + 1] == '"')
                    field.Append(line[++i]);
                else if (line[i] == '"' && (quoted || field.Length == 0))
                    quoted = !quoted;
                else if (line[i] == ',' && !quoted)
                {
                    fields.Add(field.ToString());
                    field.Clear();
                }
                else
                    field.Append(line[i]);
            }
            fields.Add(field.ToString());
            return fields.ToArray();
        }
    }
}
