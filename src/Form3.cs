using System;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Threading;


namespace ModbusEditor
    {
    public partial class Form3 : Form
        {
        private bool SettingChanged = false;
        private string startingDir = "";
        private SetupPageMgr SetupPage;

        public Form3()
            {
            InitializeComponent();
            }

        private void Form3_Load(object sender,EventArgs e)
            {
            // Remove Tab on Start
            this.Visible = false;


            // Settings.txt and the ConfigFiles/UserFiles folders are resolved against the process
            // working directory, so launching from another folder reads and writes a different
            // Settings.txt.
            startingDir = Directory.GetCurrentDirectory();

            SetupPage = new SetupPageMgr(startingDir);

            if (!File.Exists ( startingDir + "\\Settings.txt") )
                {
                // no settings file - so create one to aviod this in the future.
                SetupPage.CreateDefaultSettingsFile ( startingDir);
                }


            // attempt to load and use previous settings.
            StreamReader fp = null;
            try
                {
                // read in settings
                fp = new StreamReader(startingDir + "\\Settings.txt");

                // Each line is "name=value" or "name<TAB>value"; a line without either delimiter
                // has no second field, throws on linetext[1], and the catch below drops
                // every line after it.
                while (!fp.EndOfStream)
                    {
                    string myLine = fp.ReadLine();

                    char[] delimiters = { '=', '\t' };
                    String[] linetext = myLine.Split(delimiters);

                    String setting = linetext[0];
                    String value = linetext[1];


                    switch (setting)
                        {
                        case "UseSerial":
                            // bool.Parse accepts only "True"/"False" in any case; anything else
                            // throws and the rest of the file is skipped.
                            cbSerialSelector.Checked = bool.Parse(value);
                            SetupPage.PortSettings.UseSerial = cbSerialSelector.Checked;
                            break;

                        case "UseEthernet":
                            cbEthernetSelector.Checked = bool.Parse(value);
                            SetupPage.PortSettings.UseEthernet = cbEthernetSelector.Checked;
                            break;

                        case "DontShowInterfaceConfig":
                            cbDontShowInterfaceSelector.Checked = bool.Parse(value);
                            SetupPage.PortSettings.DontShowInterfaceConfig = cbDontShowInterfaceSelector.Checked;

                            // Reaching this key with a true value closes the form while the file
                            // is still open, and the break only leaves the switch, so the loop
                            // runs on against the closed reader and the next read throws into the
                            // catch.
                            if(cbDontShowInterfaceSelector.Checked == true)
                                {
                                this.Visible = false;
                                fp.Close();
                                this.Close();
                                break;
                                }
                            else
                                {
                                this.Visible = true;
                                }
                            break;

                        case "SerialPort":
                            // SelectSerialPort appends to the combo box each time it runs, so a
                            // second SerialPort line in the file lists every port again.
                            SelectSerialPort(value);
                            break;

                        default:
                            break;

                        }



                    }
                fp.Close();

                }
            catch
                {
                // a throw above skipped the close
                if (fp != null) fp.Close();
                }
            }


        private void cbSerialSelector_CheckedChanged(object sender,EventArgs e)
            {
            SetupPage.PortSettings.UseSerial = cbSerialSelector.Checked;
            // Setting Checked while loading raises this handler, so SettingChanged is already true
            // after Form3_Load and Continue saves even when the user changed nothing.
            SettingChanged = true;
            }

        private void cbEthernetSelector_CheckedChanged(object sender,EventArgs e)
            {
            SetupPage.PortSettings.UseEthernet = cbEthernetSelector.Checked;
            SettingChanged = true;
            }

        private void cbDontShowInterfaceSelector_CheckedChanged(object sender,EventArgs e)
            {
            // This one does not set SettingChanged, so ticking only "Don't show" writes nothing
            // when Continue is pressed.
            SetupPage.PortSettings.DontShowInterfaceConfig = cbDontShowInterfaceSelector.Checked;
            }

        private void btn_Click(object sender,EventArgs e)
            {
            if (SettingChanged && SetupPage != null)
                {
                SetupPage.SaveSettings ( startingDir );
                // A fixed 100 ms pause after saving and before the form closes.
                Thread.Sleep(100);

                }
            Close();

            }

        private void SelectSerialPort(string CurrentPort)
            {
            // Get a list of serial port names.
            string[] ports = SerialPort.GetPortNames();

            // Add each port name to the combo box.
            foreach (string port in ports)
                {
                cbForm3SerialPort.Items.Add(port);
                }

            // Make sure the current setting becomes an option to choose
            if ( !cbForm3SerialPort.Items.Contains(CurrentPort) )
                {
                // A port named in the settings but not present now is still listed, so the saved
                // value survives a session with the device unplugged.
                cbForm3SerialPort.Items.Add(CurrentPort);
                }

            // Set the combo box to initally display the current setting
            int index = cbForm3SerialPort.FindString(CurrentPort);
            // FindString matches by prefix, so "COM1" selects "COM10" when that port comes earlier
            // in the list.
            if (index >= 0)
                {
                cbForm3SerialPort.SelectedIndex = index;
                }

            }

        private void cbForm3SerialPort_SelectedIndexChanged(object sender, EventArgs e)
        {
           try
                {
                // SelectedItem is null when nothing is selected; the empty catch then leaves the
                // previous port in place.
                SetupPage.PortSettings.SerialPort = cbForm3SerialPort.SelectedItem.ToString();
                SettingChanged = true;

                }
            catch
                {

                }

        }


        }
    }
