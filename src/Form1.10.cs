using System.Windows.Forms;
using System.IO.Ports;
using Watlow.EZZone.Watbus;
using ModbusEditor.Services;

namespace ModbusEditor
{
    public partial class Form1 : Form
    {

    }
}
