/*
 * Keeps the connection settings in PortSettings, loads and saves them as Settings.txt in a given
 * folder, and shows some of them for editing in a two-column grid. The constructor loads the file,
 * first writing a defaults file when none exists. The file holds one "Key=Value" line per setting;
 * SaveSettings writes the keys and LoadSavedSettings matches them by name. RefreshSetupTab needs
 * MyGrid and DiscoveryRef set, and rebuilds the grid as serial, Ethernet and USB sections. Grid
 * edits go back into PortSettings through the value-changed handler, but they reach the file only
 * when SaveSettings is called.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace ModbusEditor
{
    class SetupPageMgr
    {
        /// <summary>
        /// Must be assigned before RefreshSetupTab, which does nothing while it is null.
        /// </summary>
        public DataGridView MyGrid;
        /// <summary>
        /// Supplies the discovered serial locations offered as Serial Port choices; RefreshSetupTab
        /// also does nothing while it is null.
        /// </summary>
        public DiscoveryServiceClass DiscoveryRef;

        public PortSettingsClass PortSettings;
        /// <summary>
        /// Ensures the grid handlers are attached only once, however often the tab is refreshed.
        /// </summary>
        bool HandlersConnected = false;
        /// <summary>
        /// True while rows are being built, so values set during building are not written back into
        /// PortSettings; it starts true until the first build finishes.
        /// </summary>
        bool BuildingGrid = true;

        int HeaderFontSize = 13;
        System.Drawing.Color SectionColor = System.Drawing.Color.LightBlue;

        public SetupPageMgr(string startingDir)
        {
            PortSettings = new PortSettingsClass();
            LoadSavedSettings(startingDir);
        }

        /// <summary>
        /// Any failure while reading, such as a line with no '=' or tab, or a value bool.Parse or
        /// ushort.Parse rejects, is swallowed by the catch. Keys read before the bad line
        /// keep their new values and later keys keep their old ones.
        /// </summary>
        public void LoadSavedSettings(string startingDir)
        {
            StreamReader reader = null;
            try
            {
                // Writing defaults first means the reader below always opens an existing file on
                // this path.
                if(!File.Exists(startingDir + "\\Settings.txt"))
                {
                    CreateDefaultSettingsFile(startingDir);
                }
                reader = new StreamReader(startingDir + "\\Settings.txt");
                string line;
                string Command;
                string State;
                // A line splits on '=' or tab: "UseSerial=True" gives "UseSerial" and "True". For
                // "ConfigFiles=a=b", State is only "a".
                char[] separators = {'=', '\t' };
                while (!reader.EndOfStream)
                {
                    line = reader.ReadLine();
                    string[] pieces = line.Split(separators);
                    Command = pieces[0];
                    State = pieces[1];
                    // Keys are matched case-sensitively, and unknown keys are skipped.
                    switch (Command)
                    {
                        case "UseSerial":
                            {
                                // bool.Parse accepts "True" and "False" in any case, which matches
                                // what SaveSettings writes.
                                PortSettings.UseSerial = bool.Parse(State);
                                break;
                            }
                        case "SerialPort":
                            {
                                PortSettings.SerialPort = State;
                                break;
                            }
                        case "UseUSB":
                            {
                                // USB discovery is always enabled, whatever the file holds.
                                PortSettings.UseUSB = true;
                                break;
                            }
                        case "USBPort":
                            {
                                PortSettings.USBPort = State;
                                break;
                            }
                        case "UseEthernet":
                            {
                                PortSettings.UseEthernet = bool.Parse(State);
                                break;
                            }
                        case "EthernetPort":
                            {
                                PortSettings.EthernetPort = State;
                                break;
                            }
                        case "ConfigFiles":
                            {
                                PortSettings.ConfigFiles = State;
                                break;
                            }
                        case "LogFiles":
                            {
                                PortSettings.LogFiles = State;
                                break;
                            }
                        case "LoggingInterval":
                            {
                                // ushort.Parse throws on text that is not a number or is above
                                // 65535, and that ends the load through the catch.
                                PortSettings.LoggingInterval = ushort.Parse(State);
                                break;
                            }
                        case "ParameterAutosave":
                            {
                                PortSettings.ParameterAutosave = bool.Parse(State);
                                break;
                            }
                        case "UseLegacyModbusAddresses":
                            {
                                PortSettings.UseLegacyModbusAddresses = bool.Parse(State);
                                break;
                            }
                        case "DontShowInterfaceConfig":
                            {
                                PortSettings.DontShowInterfaceConfig = bool.Parse(State);
                                break;
                            }
                    }
                }
                // On an exception above the catch closes the reader.
                reader.Close();
            }
            catch { if (reader != null) reader.Close(); }
        }

        public void RefreshSetupTab()
        {
            if (MyGrid == null) return;
            if (DiscoveryRef == null)return;
            // The handlers are attached here rather than in the constructor, because MyGrid is
            // assigned after construction.
            if (!HandlersConnected)
            {
                MyGrid.CellValueChanged += new DataGridViewCellEventHandler(MyGrid_CellValueChanged);
                MyGrid.CurrentCellDirtyStateChanged += new EventHandler(MyGrid_CurrentCellDirtyStateChanged);
                HandlersConnected = true;
            }
            BuildingGrid = true;
            // Rows are cleared so repeated refreshes do not stack duplicate sections.
            MyGrid.Rows.Clear();
            // EditOnEnter opens the combo editor as soon as a cell is entered.
            MyGrid.EditMode = DataGridViewEditMode.EditOnEnter;
            // This order fixes the row indices: Serial Coms 0, Use Serial 1, Serial Port 2,
            // Ethernet 3, Use Ethernet 4, USB 5, Use USB 6.
            MakeSerialPortSection();
            MakeEthernetSection();
            MakeUsbSection();
            BuildingGrid = false;
        }

        public void SaveSettings(string startingDir)
        {
            // Overwrites any existing file. Each key must match a case in LoadSavedSettings, and
            // bools are written as "True"/"False".
            StreamWriter sw = new StreamWriter(startingDir + "\\Settings.txt");
            sw.WriteLine("UseSerial=" + PortSettings.UseSerial);
            sw.WriteLine("SerialPort=" + PortSettings.SerialPort);
            sw.WriteLine("UseUSB=" + PortSettings.UseUSB);
            sw.WriteLine("USBPort=" + PortSettings.USBPort);
            sw.WriteLine("UseEthernet=" + PortSettings.UseEthernet);
            sw.WriteLine("EthernetPort=" + PortSettings.EthernetPort);
            sw.WriteLine("ConfigFiles=" + PortSettings.ConfigFiles);
            sw.WriteLine("LogFiles=" + PortSettings.LogFiles);
            sw.WriteLine("LoggingInterval=" + PortSettings.LoggingInterval);
            sw.WriteLine("ParameterAutosave=" + PortSettings.ParameterAutosave);
            sw.WriteLine("UseLegacyModbusAddresses=" + PortSettings.UseLegacyModbusAddresses);
            sw.WriteLine("DontShowInterfaceConfig=" + PortSettings.DontShowInterfaceConfig);
            sw.Close();
        }

        /// <summary>
        /// Sets the in-memory defaults as well as writing them, so the load that follows reads back
        /// the same values.
        /// </summary>
        public void CreateDefaultSettingsFile(string startingDir)
        {
            PortSettings.UseSerial = true;
            PortSettings.SerialPort = "COM4";
            PortSettings.UseUSB = false;
            PortSettings.USBPort = "USB2";
            PortSettings.UseEthernet = false;
            PortSettings.EthernetPort = "10.0.0.1";
            PortSettings.ConfigFiles = "ConfigFiles";
            PortSettings.LogFiles = "LogFiles";
            PortSettings.LoggingInterval = 500;
            PortSettings.ParameterAutosave = true;
            PortSettings.UseLegacyModbusAddresses = false;
            PortSettings.DontShowInterfaceConfig = false;
            SaveSettings(startingDir);
        }


        private void MyGrid_CurrentCellDirtyStateChanged(object sender, EventArgs e)
        {
            // Committing as soon as the cell is dirty makes a combo selection raise
            // CellValueChanged at once, rather than when the cell loses focus.
            if (MyGrid.IsCurrentCellDirty)
            {
                MyGrid.CommitEdit(DataGridViewDataErrorContexts.Commit);
            }
        }

        private void MyGrid_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            if (BuildingGrid) return;
            // Ignores label-column edits and row 0, which is the serial header.
            if (e.ColumnIndex < 1 || e.RowIndex < 1) return;
            string State = MyGrid.Rows[e.RowIndex].Cells[1].Value.ToString();
            // Dispatch is by the label text in column 0, so renaming a label in a Make method must
            // be matched by its case here.
            switch (MyGrid.Rows[e.RowIndex].Cells[0].Value.ToString())
            {
                case "Use Serial":
                    {
                        PortSettings.UseSerial = bool.Parse(State);
                        break;
                    }
                case "Use Ethernet":
                    {
                        PortSettings.UseEthernet = bool.Parse(State);
                        break;
                    }
                case "Use USB":
                    {
                        // Whatever is picked, USB stays enabled, which matches the load rule and
                        // the single "Always" choice.
                        PortSettings.UseUSB = true;
                        break;
                    }
                case "Serial Port":
                    {
                        PortSettings.SerialPort = State;
                        break;
                    }
                case "Config":
                    {
                        PortSettings.ConfigFiles = State;
                        break;
                    }
                case "Logging":
                    {
                        PortSettings.LogFiles = State;
                        break;
                    }
                case "Logging Interval":
                    {
                        PortSettings.LoggingInterval = ushort.Parse(State);
                        break;
                    }
                case "Parameter Auto-Save":
                    {
                        PortSettings.ParameterAutosave = bool.Parse(State);
                        break;
                    }
            }
        }


        private void MakeSerialPortSection()
        {
            // Header row: both cells get the section colour, and the label gets the larger header
            // font.
            int Index = MyGrid.Rows.Add();
            MyGrid.Rows[Index].Cells[0].Style.BackColor = SectionColor;
            MyGrid.Rows[Index].Cells[1].Style.BackColor = SectionColor;
            MyGrid.Rows[Index].Cells[0].Value = "Serial Coms";
            MyGrid.Rows[Index].Cells[0].Style.Font = new System.Drawing.Font("Arial", HeaderFontSize);
            Index = MyGrid.Rows.Add();
            MyGrid.Rows[Index].Cells[0].Value = "Use Serial";
            DataGridViewComboBoxCell dgvCmb = new DataGridViewComboBoxCell();
            dgvCmb.Items.Add("True");
            dgvCmb.Items.Add("False");
            // bool.ToString gives "True" or "False", which are exactly the combo's items.
            dgvCmb.Value = PortSettings.UseSerial.ToString();
            MyGrid.Rows[Index].Cells[1] = dgvCmb;
            Index = MyGrid.Rows.Add();
            MyGrid.Rows[Index].Cells[0].Value = "Serial Port";
            dgvCmb = new DataGridViewComboBoxCell();
            NetworkClass TheseSettings = DiscoveryRef.GetSerialDetails();
            // Without discovery details, only the saved port is offered.
            if (TheseSettings == null)
            {
                dgvCmb.Items.Add(PortSettings.SerialPort.ToString());
                dgvCmb.Value = PortSettings.SerialPort.ToString();
                MyGrid.Rows[Index].Cells[1] = dgvCmb;
            }
            else
            {
                foreach (Watlow.EZZone.Watbus.Connection.WatbusLocation Loc in TheseSettings.Locations)
                {
                    dgvCmb.Items.Add(Loc.Description);
                }
                // An undiscovered saved port is added as an extra item, so the cell's value is
                // always among its items.
                if (!dgvCmb.Items.Contains(PortSettings.SerialPort.ToString()))
                {
                    string temp = PortSettings.SerialPort.ToString();
                    dgvCmb.Items.Add(temp);
                    dgvCmb.Value = temp;
                }
                else
                {
                    dgvCmb.Value = PortSettings.SerialPort.ToString();
                }
                MyGrid.Rows[Index].Cells[1] = dgvCmb;
            }
        }

        private void MakeUsbSection()
        {
            int Index = MyGrid.Rows.Add();
            MyGrid.Rows[Index].Cells[0].Style.BackColor = SectionColor;
            MyGrid.Rows[Index].Cells[1].Style.BackColor = SectionColor;
            MyGrid.Rows[Index].Cells[0].Value = "USB";
            MyGrid.Rows[Index].Cells[0].Style.Font = new System.Drawing.Font("Arial", HeaderFontSize);
            Index = MyGrid.Rows.Add();
            MyGrid.Rows[Index].Cells[0].Value = "Use USB";
            DataGridViewComboBoxCell dgvCmb = new DataGridViewComboBoxCell();
            // "Always" is the only choice, which reflects UseUSB being forced to true on load and
            // on edit.
            dgvCmb.Items.Add("Always");
            dgvCmb.Value = "Always";
            MyGrid.Rows[Index].Cells[1] = dgvCmb;
        }

        private void MakeEthernetSection()
        {
            int Index = MyGrid.Rows.Add();
            MyGrid.Rows[Index].Cells[0].Style.BackColor = SectionColor;
            MyGrid.Rows[Index].Cells[1].Style.BackColor = SectionColor;
            MyGrid.Rows[Index].Cells[0].Value = "Ethernet";
            MyGrid.Rows[Index].Cells[0].Style.Font = new System.Drawing.Font("Arial", HeaderFontSize);
            Index = MyGrid.Rows.Add();
            MyGrid.Rows[Index].Cells[0].Value = "Use Ethernet";
            DataGridViewComboBoxCell dgvCmb = new DataGridViewComboBoxCell();
            dgvCmb.Items.Add("True");
            dgvCmb.Items.Add("False");
            // Set from the current setting, as "True" or "False", to match the two items above.
            dgvCmb.Value = PortSettings.UseEthernet.ToString();
            MyGrid.Rows[Index].Cells[1] = dgvCmb;
        }       
    }
}
